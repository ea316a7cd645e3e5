/*
 * Lists the twelve zodiac signs as an enum, from Aries to Pisces.
 */
using UnityEngine;

public enum Constellations
{
	Aries,
	Taurus,
	Gemini,
	Cancer,
	Leo,
	Virgo,
	Libra,
	Scorpio,
	Sagittarius,
	Capricorn,
	Aquarius,
	Pisces
}
