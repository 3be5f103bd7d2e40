/*
 * Opens the inbox window with the HUD mail button and checks the message list, what each kind of
 * message shows and the buttons it brings, and the answers to alliance offers. Play.Calls supplies
 * the recorded requests and Play.Data the server-side data. Rows are addressed by their one-based
 * position in a list ordered newest first. Removing a message moves every row below it up by one.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The inbox: the list, reading a message with what it carries, and answering alliance messages.
public class InboxTests
{
	const string Rows = "GUIWindow_inbox/message_item_wrapper/";

	/// <summary>
	/// Boots into the game and opens the inbox, then returns the persistent object used for checks
	/// on the HUD and the user.
	/// </summary>
	static DontDestroyOnLoad OpenInbox()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_GUIIndependent/BottomMail/gui_mail", "btn_inbox, ToggleWindow");
		return ddol;
	}

	/// <summary>
	/// Title labels of all rows in child order; an empty inbox gives a single placeholder row.
	/// </summary>
	static string[] Titles() { return GameObject.Find(Rows.TrimEnd('/')).transform.Cast<Transform>().Select(r => r.Find("title").GetComponent<UILabel>().text).ToArray(); }

	/// <summary>
	/// The row number is appended after a literal 0, so only rows 1 to 9 resolve; row 10 would
	/// become message_010.
	/// </summary>
	static void Read(int row) { Play.Click(Rows + "message_0" + row + "/btn_message_0" + row, string.Empty); }

	[Fact]
	public void TheListShowsTheNewestFirstAndReadsIt()
	{
		DontDestroyOnLoad ddol = OpenInbox();
		Assert.Equal(new[] { "Application", "Credits wanted", "Invitation", "A new alliance", "Energy sold", "Research done", "Achievement First steps", "Welcome" }, Titles());
		// Opening the list marks the newest message, id 11, as read with a single request, and the
		// last entry of the server's list then reads read.
		Assert.Equal(new[] { "id=11&status=read" }, Play.Calls("/messageinbox/set_status"));
		Assert.Equal("read", (string)Play.Data("messageinbox_find_all").Last()["status"]);
		// After that the mail button counts 5 unread messages.
		Assert.Equal("5", Play.Text(ddol.pGUIIndependent.BottomMail, "btn_label"));
		UILabel first = GameObject.Find(Rows + "message_01/title").GetComponent<UILabel>(), second = GameObject.Find(Rows + "message_02/title").GetComponent<UILabel>();
		// The opened first row drops to normal weight, while the unread second row stays bold.
		Assert.Equal(FontStyle.Normal, first.fontStyle);
		Assert.Equal(FontStyle.Bold, second.fontStyle);
		Assert.Equal("Lone_Wolf wants to join.", Play.Text(Play.Window("GUIWindow_inbox"), "message_content/message_text/content"));
		Assert.Equal("Received: 2026-12-07 09:00:00", Play.Text(Play.Window("GUIWindow_inbox"), "message_content/info/hdl_received"));
	}

	[Fact]
	public void AnEmptyInboxSaysSo()
	{
		Play.Boot();
		((JArray)Play.Data("messageinbox_find_all")).Clear();
		Play.Login();
		Play.Click("_GUIIndependent/BottomMail/gui_mail", "btn_inbox, ToggleWindow");
		Assert.Equal(new[] { "No messages" }, Titles());
		Assert.False(Play.Window("GUIWindow_inbox").transform.Find("message_actions").gameObject.activeSelf);
	}

	[Fact]
	public void EachKindOfMessageShowsWhatItCarries()
	{
		DontDestroyOnLoad ddol = OpenInbox();
		GameObject inbox = Play.Window("GUIWindow_inbox");
		// Rows in list order: 5 energy sale, 2 credit request, 3 invitation, 4 new alliance, 7
		// achievement, 6 research.
		Read(5);
		Assert.True(inbox.transform.Find("message_content/message_text/additional_data_energy").gameObject.activeSelf);
		Assert.Equal("Your energy was sold.", Play.Text(inbox, "message_content/message_text/content"));

		Read(2);
		RENROFENButton profile = inbox.transform.Find("message_actions/btn_user_profile").GetComponentInChildren<RENROFENButton>();
		Assert.Equal("Alan_Turing", profile.pAdditionalData["user_name"]);
		Assert.Equal("offer", inbox.transform.Find("message_actions/btn_network/btn_accept").GetComponent<RENROFENButton>().pBtnOriginalKey);

		Read(3);
		Assert.Equal("3", inbox.transform.Find("message_actions/btn_network_profile").GetComponentInChildren<RENROFENButton>().pAdditionalData["network_id"]);
		Read(4);
		// Reading the new-alliance message requests that one alliance, and its profile button
		// becomes active.
		Assert.Equal(new[] { "syndicate_id=4" }, Play.Calls("/syndicate/list_all"));
		Assert.Equal(BtnState.ACTIVE, inbox.transform.Find("message_actions/btn_network_profile").GetComponentInChildren<RENROFENButton>().pBtnState);
		Assert.Equal("Grid Masters was founded.", Play.Text(inbox, "message_content/message_text/content"));

		Read(7);
		// Achievement and research messages each open their own info window; the research one also
		// requests the next developments.
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_achievementinfo"));
		Assert.Equal("First steps", Play.Text(Play.Window("GUIWindow_achievementinfo"), "achievement_title"));

		Read(6);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_technologyinfo"));
		Assert.NotEmpty(Play.Calls("/my/tech_next_dev"));
	}

	[Fact]
	public void AnsweringAnAllianceMessageActsAndTakesItOffTheList()
	{
		DontDestroyOnLoad ddol = OpenInbox();
		const string accept = "GUIWindow_inbox/message_actions/btn_network/btn_accept", refuse = "GUIWindow_inbox/message_actions/btn_network/btn_refuse";
		// Rows are answered from the bottom up, 3, then 2, then 1, so each removal leaves the rows
		// still to be read in place.
		Read(3);
		Play.Click(accept, "accept, AcceptNetworkOffer");
		Assert.Equal(new[] { "syndicate_id=3" }, Play.Calls("/syndicate/apply"));
		// Accepting the invitation puts the player in alliance 3, both on the server and in the
		// client's user stats.
		Assert.Equal("3", (string)Play.Data("my_get_stats")["syndicate_id"]);
		Assert.Equal("3", ddol.pUser.pUserStats["syndicate_id"].ToString());
		Assert.DoesNotContain("Invitation", Titles());

		Read(2);
		Play.Click(accept, "accept, AcceptNetworkOffer");
		// Accepting the credit request accepts trade 31 and closes it in the server's trade list.
		Assert.Equal(new[] { "id=31" }, Play.Calls("/trade/accept"));
		Assert.Equal("closed", (string)Play.Data("syndicate")["trades"][0]["status"]);
		Assert.DoesNotContain("Credits wanted", Titles());

		// Only an alliance's admin may answer an application: the server refuses, and the game
		// deletes the message.
		Read(1);
		Play.Click(refuse, "refuse, RefuseNetworkOffer");
		Assert.Equal(new[] { "their_id=40" }, Play.Calls("/syndicate/refuse"));
		// Id 11 is the newest message, the one marked read when the inbox opened.
		Assert.Equal(new[] { "id=11" }, Play.Calls("/messageinbox/delete"));
		Assert.Equal(new[] { "A new alliance", "Energy sold", "Research done", "Achievement First steps", "Welcome" }, Titles());
	}
}
