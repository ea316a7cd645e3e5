// UserListScene (cards), and the rules it rests on: follow status on a card, the carousel.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;
using static CardSteps;

public class CardTests
{
    /// <summary>
    /// Get returns null when nothing carries that name, so a missing label makes this throw rather
    /// than read as empty text.
    /// </summary>
    static string Label(Harness h, string name) { return h.Get<UILabel>(name).text; }

    static string Status(Harness h, int id)
    {
        // Asks the server's own state, under its lock because the server answers on its own
        // threads, for the follow relation from the signed-in 小明 (10001) toward the given id, so
        // tests check what was stored and not what the card shows.
        lock (h.Server.State.Lock) return h.Server.State.Status(h.Server.State.Get(10001), h.Server.State.Get(id));
    }

    [Fact]
    public void DraggingTheStripBrowsesTheCardsAndTheFollowButtonFollows()
    {
        using Harness h = new Harness();
        // ToCards leaves the strip at rest on the first card of the Hot batch, index 0.
        ToCards(h);
        Assert.Equal("随便看看", Label(h, "TitleLabel"));
        Assert.Equal("小红", Shown(h));
        Assert.Equal("6", Label(h, "FansCount"));
        Assert.Equal("取消关注", Label(h, "FollowLabel"));
        // Two left swipes of 200 step two cards forward, from 小红 at index 0 to 婷婷 at index 2, and
        // TalvoToIndex follows the shown card.
        Drag(h, -200, 2);
        Assert.Equal("婷婷", Shown(h));
        Assert.Equal("关注用户", Label(h, "FollowLabel"));
        Assert.Equal(2, AppController.Instance.TalvoToIndex);
        // A right swipe of the same length steps one card back, to 阿杰 at index 1.
        Drag(h, 200);
        Assert.Equal("阿杰", Shown(h));
        Assert.Equal("取消关注", Label(h, "FollowLabel"));
        Drag(h, -50); // too short: the strip springs back
        Assert.Equal("阿杰", Shown(h));
    }

    [Fact]
    public void ChangeBtnBringsANewRandomBatch()
    {
        using Harness h = new Harness();
        ToCards(h);
        UserCardData first = AppController.Instance.UserCardDataList[0];
        h.Do("click ChangeBtn");
        // Waits for a Random batch of nine cards; the second argument only labels the failure
        // message if the wait times out.
        h.Until(() => AppController.Instance.CurCardType == "Random" && AppController.Instance.UserCardDataList.Count == 9, "212 Random");
        // Lets the strip rebuild before the shown name is read.
        h.Wait(0.2);
        // NotSame compares references, so it holds for any freshly built batch even if the same
        // player comes back first.
        Assert.NotSame(first, AppController.Instance.UserCardDataList[0]);
        Assert.Equal(AppController.Instance.UserCardDataList[0].player.GetNickname(), Shown(h));

        // Pressed again, twice: still one "刷新中" loop, stepping every 0.1 s.
        h.Do("click ChangeBtn");
        // The second click lands about half a step into the loop the first click started.
        h.Wait(0.05);
        h.Do("click ChangeBtn");
        UILabel label = h.Get<UILabel>("ChangeLabel");
        int steps = 0;
        // Fifty samples of 0.02 s cover one second of frames; one label stepping every 0.1 s
        // changes about 10 times, so two overlapping loops would push the count well past 11.
        for (int i = 0; i < 50; i++)
        {
            string was = label.text;
            h.Wait(0.02);
            if (label.text != was) steps++;
        }
        Assert.InRange(steps, 9, 11);
    }

    [Fact]
    public void ListRowsOpenTheirCardAndLoadMoreStopsAt100()
    {
        using Harness h = new Harness();
        // Adds P0 to P99 after the seeded players; with the nine seeded rows first, Pk lands on
        // row 9 + k, so row 99 holds P90 and the 100-row cap, not the data, ends the list.
        lock (h.Server.State.Lock)
            for (int i = 0; i < 100; i++) h.Server.State.NewAccount(1).Nickname = "P" + i;
        ToCards(h);
        h.Do("click ListBtn");
        h.Wait(0.3);
        GameObject[] rows = Children<UserList>(h, "UserListParent").Select(r => r.gameObject).ToArray();
        // The list opens with a first page of ten rows.
        Assert.Equal(10, rows.Length);
        Assert.Equal("婷婷", rows[2].GetComponent<UserList>().NameLabel.text);
        // "#3" picks the third object of that name, the row at index 2 (婷婷); the empty reply means
        // the click was taken, where a refused click answers with text such as "takes no click".
        Assert.Equal("", h.Do("click UserList(Clone)#3"));
        h.Wait(0.3);
        Assert.Equal("婷婷", Shown(h));
        // Opening a card from a row closes the list panel.
        Assert.Null(h.Find("ListObject"));

        h.Do("click ListBtn");
        // Each LoadMore click adds ten rows: nine clicks take the list from 10 to 100, waiting for
        // each page because the server answers asynchronously.
        for (int n = 20; n <= 100; n += 10)
        {
            h.Do("click LoadMoreBtn");
            h.Until(() => Children<UserList>(h, "UserListParent").Length == n, n + " rows");
        }
        Assert.Equal("P90", Children<UserList>(h, "UserListParent")[99].NameLabel.text);
        // At 100 rows a further click shows NoMore and removes the button.
        h.Do("click LoadMoreBtn");
        Assert.True(h.Shown("NoMore"));
        Assert.Null(h.Find("LoadMoreBtn"));
    }

    [Fact]
    public void SearchSuggestsNamesThenOpensTheExactCardAndBackReturnsToTheSearch()
    {
        using Harness h = new Harness();
        ToCards(h);
        h.Do("click SearchBtn");
        h.Wait(0.3);
        h.Do("type SearchInput 小");
        // Suggestions come from the server, so the test waits for the 小雪 entry before reading the
        // list.
        h.Until(() => h.Find("NameParent/小雪") != null, "111 suggestions");
        // Only the two other players whose names start with 小 are offered; 小明, the signed-in
        // player, is not among them.
        Assert.Equal(new[] { "小红", "小雪" }, Children<UILabel>(h, "NameParent").Select(l => l.text));
        h.Do("click 小雪");
        h.Until(() => Shown(h) == "小雪", "111 exact");
        h.Wait(0.3);
        // A card opened from a search sits under the 搜索 title, without the list button and with
        // the search panel gone.
        Assert.Equal("搜索", Label(h, "TitleLabel"));
        Assert.Null(h.Find("ListBtn"));
        Assert.Null(h.Find("SearchObject"));

        // Back from a search card returns to the search panel instead of the Hot cards; the search
        // panel's own back button then returns to the first Hot card.
        h.Do("click BackBtn");
        h.Wait(0.3);
        Assert.True(h.Shown("SearchObject/SearchInput"));
        Assert.Null(h.Find("CardObject"));
        h.Do("click SearchBackBtn");
        h.Wait(0.3);
        Assert.Equal("小红", Shown(h));
        Assert.Equal("随便看看", Label(h, "TitleLabel"));
    }

    [Fact]
    public void FollowAndUnfollowFromACard()
    {
        using Harness h = new Harness();
        ToCards(h);
        Drag(h, -200, 2);
        // 婷婷 starts with 2 fans and no follow from 小明.
        Assert.Equal(("婷婷", "2", "关注用户"), (Shown(h), Label(h, "FansCount"), Label(h, "FollowLabel")));
        h.Do("click FollowBtn");
        // Count and label change as soon as the button is clicked, before the server answers;
        // Until then waits for the stored status.
        Assert.Equal(("3", "取消关注"), (Label(h, "FansCount"), Label(h, "FollowLabel")));
        // MutualFollow shows she already follows 小明; unfollowing drops the relation back to
        // beFollowed.
        h.Until(() => Status(h, 10004) == "MutualFollow", "207");
        h.Do("click FollowBtn");
        Assert.Equal(("2", "关注用户"), (Label(h, "FansCount"), Label(h, "FollowLabel")));
        h.Until(() => Status(h, 10004) == "beFollowed", "207");
    }

    [Fact]
    public void SayHiOpensTheChatWithThatPlayer()
    {
        using Harness h = new Harness();
        ToCards(h);
        Drag(h, -200);
        h.Do("click SayHiBtn");
        h.Until(() => h.Scene == "ChatScene" && h.Find("NameLabel") != null, "ChatScene");
        h.Wait(0.1);
        Assert.Equal("阿杰", Label(h, "NameLabel"));
        Assert.Equal(10003, ChatController.ChatInfo.player.GetPlayerID());
    }

    [Fact]
    public void ReportAPlayerFromHisCard()
    {
        using Harness h = new Harness();
        ToCards(h);
        Drag(h, -200);
        h.Do("click ReportBtn");
        h.Wait(0.3);
        Assert.Null(h.Find("CardObject"));
        h.Do("click Report3");
        Assert.Equal("确认举报该用户吗？", Label(h, "ConfirmBox/NoticeLabel"));
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Shown("ReportSucessPanel/FinishBtn"), "501");
        h.Wait(0.3);
        lock (h.Server.State.Lock)
        {
            Report r = h.Server.State.Reports.Single();
            Assert.Equal((10001, 1, 10003, 3), (r.PlayerID, r.ReportType, r.ReportID, r.ReportReason));
        }
        Assert.Null(h.Find("ReportPanel"));
        h.Do("click FinishBtn");
        h.Wait(0.3);
        Assert.Equal("阿杰", Shown(h));
    }

    [Fact]
    public void AfterACancelOnlyTheNewReasonIsReportedOnce()
    {
        using Harness h = new Harness();
        ToCards(h);
        h.Do("click ReportBtn");
        h.Wait(0.3);
        h.Do("click Report0");
        h.Do("click CancelBtn");
        h.Wait(0.3);
        h.Do("click Report3");
        h.Do("click ConfirmBox/EnterButton");
        h.Until(() => h.Shown("ReportSucessPanel/FinishBtn"), "501");
        h.Wait(0.5);
        lock (h.Server.State.Lock) Assert.Equal(3, h.Server.State.Reports.Single().ReportReason);
        Assert.Null(h.Find("ConfirmBox/EnterButton"));
    }

    [Fact]
    public void BackGoesToMainScene()
    {
        using Harness h = new Harness();
        ToCards(h);
        h.Do("click BackBtn");
        h.Until(() => h.Scene == "MainScene", "MainScene");
    }

    // Each follow status a card can have and what a click makes of it, on the card and on the server.
    [Theory]
    [InlineData(0, "小红", "6", "取消关注", "5", "关注用户", "beFollowed")]
    [InlineData(1, "阿杰", "2", "取消关注", "1", "关注用户", "UnFollow")]
    [InlineData(4, "大伟", "1", "关注用户", "2", "取消关注", "Followed")]
    public void FollowStatusChangesOnACard(int index, string name, string fans, string label, string fansAfter, string labelAfter, string status)
    {
        using Harness h = new Harness();
        ToCards(h);
        // Drag runs its loop zero times for index 0, so the first card stays put.
        Drag(h, -200, index);
        Assert.Equal((name, fans, label), (Shown(h), Label(h, "FansCount"), Label(h, "FollowLabel")));
        h.Do("click FollowBtn");
        Assert.Equal((fansAfter, labelAfter), (Label(h, "FansCount"), Label(h, "FollowLabel")));
        // Row 0: 小红 is followed and follows back, so unfollowing leaves beFollowed at 5 fans; row
        // 1: 阿杰 is followed without following back, so it becomes UnFollow; row 4: 大伟 is not
        // followed and becomes Followed at 2 fans.
        h.Until(() => Status(h, AppController.Instance.UserCardDataList[index].player.GetPlayerID()) == status, "207");
    }

    [Fact]
    public void CarouselStopsAtBothEndsOfTheList()
    {
        using Harness h = new Harness();
        ToCards(h);
        // A right swipe on the first card leaves it and index 0 unchanged.
        Drag(h, 200);
        Assert.Equal(("小红", 0), (Shown(h), AppController.Instance.TalvoToIndex));
        // Eight left swipes reach index 8, the last of the nine cards, and a further one stays
        // there.
        Drag(h, -200, 8);
        Assert.Equal(("Mia", 8), (Shown(h), AppController.Instance.TalvoToIndex));
        Drag(h, -200);
        Assert.Equal(("Mia", 8), (Shown(h), AppController.Instance.TalvoToIndex));
        // Four right swipes from index 8 land on index 4, 大伟.
        Drag(h, 200, 4);
        Assert.Equal("大伟", Shown(h));
    }

    [Fact]
    public void CarouselWithThreeCardsOpensTheLastFromTheList()
    {
        using Harness h = new Harness();
        lock (h.Server.State.Lock)
            for (int id = 10005; id <= 10010; id++) h.Server.State.Accounts.Remove(id);
        ToCards(h);
        h.Do("click ListBtn");
        h.Wait(0.3);
        // Clicks the third row directly, opening the last card.
        NGUIHost.Click(Children<UserList>(h, "UserListParent")[2].gameObject);
        h.Wait(0.3);
        Assert.Equal("婷婷", Shown(h));
        // A left swipe on the last of three cards stays on it, and two right swipes from index 2
        // reach 小红 at index 0.
        Drag(h, -200);
        Assert.Equal("婷婷", Shown(h));
        Drag(h, 200, 2);
        Assert.Equal("小红", Shown(h));
    }
}

// What the card and chat tests share: the way to the cards, the cards on the screen, a swipe, the rows of a list.
public static class CardSteps
{
    // Signed in as 小明 (10001), MainScene's find button: the "Hot" cards, 小红 6 fans, 阿杰, 婷婷, Lily, 大伟, Tom, 小雪, 阿龙, Mia.
    public static void ToCards(Harness h)
    {
        h.SignIn();
        h.Do("click FindBtn");
        // Waits for all three: the scene name, no Transition(Clone) object left, and TitleLabel
        // present, before any drag or click.
        h.Until(() => h.Scene == "UserListScene" && GameObject.Find("Transition(Clone)") == null && h.Find("TitleLabel") != null, "cards");
    }

    // The names of the cards on the screen (one when the strip is at rest).
    public static string Shown(Harness h)
    {
        // Reads the "show" dump; each UserCard clone's NameLabel line yields its quoted text, as .
        // stops at a line end, and the names are joined with commas, so a strip caught between two
        // cards gives "a,b" and fails a single-name check.
        return string.Join(",", Regex.Matches(h.Do("show"), "UserCard\\(Clone\\)/NameLabel: label \"(.*)\"").Select(m => m.Groups[1].Value));
    }

    public static void Drag(Harness h, int dx, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            // The drag is horizontal only: a negative dx steps forward through the cards, a
            // positive one steps back.
            h.Do("drag UserCard(Clone) " + dx + " 0");
            // Lets the strip settle between swipes, so each drag starts from a card at rest.
            h.Wait(0.3);
        }
    }

    // The components of this type on the children of parent, in order.
    public static T[] Children<T>(Harness h, string parent) where T : Component
    {
        List<T> list = new List<T>();
        // Walks the direct children in hierarchy order and skips any without a T; a parent that
        // isn't found makes this throw.
        foreach (Transform t in h.Find(parent).transform)
            if (t.GetComponent<T>() != null) list.Add(t.GetComponent<T>());
        return list.ToArray();
    }
}
