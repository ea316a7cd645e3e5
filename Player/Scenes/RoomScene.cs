// RoomScene: the stage and its waiting line (UpStageController), the chat with picture and voice lines, the settings,
// member and report panels. Its ChatRoomManager comes along from the scene that entered the room.
using System.Collections;
using UnityEngine;

public static class RoomScene
{
    public static void Create()
    {
        GameObject root = Build.Obj("UI Root");
        Scenes.Camera(root);
        // Panels on top first: of two buttons with one name, the one on the open top panel is found first.
        GameObject done = Build.Panel("ReportSucessPanel", root);
        GameObject report = Build.Panel("ReportPanel", root);
        GameObject members = Build.Panel("StageMemberPanel", root);
        GameObject set = Build.Panel("StageSettingPanel", root);
        StageController st = Build.Obj("StageController", root).AddComponent<StageController>();
        GameObject s = st.gameObject;
        st.BigPic = Build.Obj("BigPic", root, 0, 0, false).AddComponent<BigPictureView>();
        Build.Fill(st.BigPic, st.BigPic.gameObject);

        StageSettingCtrl ss = st.StageSettingPanel = set.AddComponent<StageSettingCtrl>();
        Build.Fields(ss, set, "ReportBtn", "StageMemberBtn", "BackBtn");
        ss.StageMemberPanel = members;
        Build.Fields(ss, members, "MemberBackBtn", "NoPerson", "MemberParent", "LoadMore");
        Build.Fields(ss, ss.LoadMore, "LoadMoreBtn", "NoMore");
        ss.NoPerson.AddComponent<UISprite>().spriteName = "NoPerson";
        ss.NoMore.AddComponent<UISprite>().spriteName = "NoMore";
        ss.MemberPrefab = Build.Prefab("MemberPrefab");
        Build.Box(ss.MemberPrefab, 600, 120);
        Build.Fill(ss.MemberPrefab.AddComponent<StageMember>(), ss.MemberPrefab);

        SelectReport sr = st.ReportPanel = ss.ReportPanel = Build.Report(report, done, set);
        st.ReportSucessPanel = sr.ReportSucessPanel;

        // The UIPanels whose depths StageController sets: each of the four panels, and two inside it.
        st.StageSettingUIPanel = set.GetComponent<UIPanel>();
        st.MemberListPanel = members.GetComponent<UIPanel>();
        st.ReportUIPanel = report.GetComponent<UIPanel>();
        st.SucessPanel = done.GetComponent<UIPanel>();
        Build.Fields(st, set, "SettingTopPanel", "SettingPanel");
        Build.Fields(st, members, "MemberTopPanel", "MemberPanel");
        Build.Fields(st, report, "ReportTopPanel", "ReportSettingPanel");
        Build.Fields(st, done, "SucessTopPanel", "SucessSettingPanel");

        // The stage: the room's background and name, the waiting line, the performer's model under Stage.
        Build.Fields(st, s, "StageBG", "NameLabel", "BackButton", "SettingBtn", "TalkButton", "ChatParent");
        st.failDownPic = new Texture2D(8, 8) { name = "failDownPic" };
        UpStageController up = Build.Obj("UpStageController", root).AddComponent<UpStageController>();
        up.Stage = Build.Obj("Stage", root, 0, 200).transform;
        Build.Fields(up, up.gameObject, "SendUpButton", "WaitingButton", "Loading", "Acting", "LineLabel");
        up.Loading.AddComponent<Loading>();
        up.Loading.AddComponent<UISprite>().spriteName = "Loading";
        up.Acting.AddComponent<UISprite>().spriteName = "Acting";

        // The chat: own and others' lines, and StageController's picture and voice lines, all under ChatParent.
        SendChatController chat = up.SendChat = Build.Obj("SendChatController", root).AddComponent<SendChatController>();
        chat.ChatParent = st.ChatParent;
        Build.Fields(chat, chat.gameObject, "input", "SendButton");
        chat.ChatPrefab = Build.Prefab("ChatPrefab");
        ChatInStage line = chat.ChatPrefab.AddComponent<ChatInStage>();
        Build.Fill(line, chat.ChatPrefab);
        Build.Box(line.MessageBG.gameObject, 400, 60);
        st.PicMessagePre = Build.Prefab("PicMessagePre");
        PicInStage pic = st.PicMessagePre.AddComponent<PicInStage>();
        Build.Fill(pic, st.PicMessagePre);
        Build.Box(pic.Pic.gameObject, 200, 150);
        st.TalkMessagePre = Build.Prefab("TalkMessagePre");
        Build.Fill(st.TalkMessagePre.AddComponent<TalkInStage>(), st.TalkMessagePre);
    }
}

// Blank placeholder for the stage models' dance animation (ten seconds): its events, the music at the start and SetOver at the end.
public class StageShowClip : MonoBehaviour
{
    IEnumerator Start()
    {
        SendMessage("StartShowMusic");
        yield return new WaitForSeconds(10f);
        SendMessage("StopShowMusic");
        SendMessage("SetOver");
    }
}
