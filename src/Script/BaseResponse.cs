/*
 * Stores a response header's version, command id and data length through setters; only the command
 * id can be read back, through BackCmdld.
 */
using UnityEngine;

public class BaseResponse : MonoBehaviour {
    private ushort Version;
    private short Cmdld;
    private ushort DataLen;

    public short BackCmdld
    {
        get
        {
            return Cmdld;
        }
    }

    public void SetVersion(short inVersion)
    {
        // The unchecked cast wraps negative input, so -1 is stored as 65535.
        Version = (ushort)inVersion;
    }

    public void SetCmdld(short inCmdld)
    {
        Cmdld = inCmdld;
    }

    public void SetDataLen(short inDataLen)
    {
        DataLen = (ushort)inDataLen;
    }
}
