using SimpleJSON;
using UnityEngine;
using Xunit;

public class ServerTests : GameTest
{
    static bool Synced(string table)
    {
        return game.localDB.GetVersion(table) != "2019-01-01 00:00:00";
    }

    [Fact]
    public void TextsComeInTheDeviceLanguageThenEnglishThenTheDefault()
    {
        Engine.systemLanguage = SystemLanguage.German;
        StartGame();
        RunUntil(() => Synced("localization"));

        Assert.Equal("2020-03-02 09:30:00", game.localDB.GetVersion("localization"));
        // With German as the device language the German text comes back, while GoalPlace3 falls
        // back to English. For Good, the given default is returned; without a default the key
        // comes back between exclamation marks.
        Assert.Equal("ZUM STARTEN TIPPEN", LocalizationManager.GetLocalizedValue("TAP TO START", "TAP TO START"));
        Assert.Equal("3RD PLACE", LocalizationManager.GetLocalizedValue("GoalPlace3"));
        Assert.Equal("Good!", LocalizationManager.GetLocalizedValue("Good", "Good!"));
        Assert.Equal("!Good!", LocalizationManager.GetLocalizedValue("Good"));
        // No French text is stored while the game runs in German; the next test finds French texts
        // once it starts in French.
        Assert.Null(game.localDB.GetLocalizationForKey("Fever", "fr"));
        LoseTheRace();
        Engine.RunFrames(1);
        // The restart instruction shown after a loss is in German too.
        Assert.Equal("ZUM NEUSTART TIPPEN", game.instructionLabel.text);
    }

    [Fact]
    public void LanguageChosenForTheNextStartTakesEffectThen()
    {
        StartGame();
        // The choice leaves the running language unchanged. Engine.Reset and a second StartGame
        // make the next launch, which keeps the same data folder and reads the choice back.
        LocalizationManager.instance.RestartAppWithLanguage("fr");
        Assert.Equal("en", LocalizationManager.instance.language);
        Engine.Reset();
        StartGame();
        RunUntil(() => game.localDB.GetVersion("localization") == "2020-03-02 09:30:00");

        Assert.Equal("fr", LocalizationManager.instance.language);
        Assert.Equal("FIÈVRE !", LocalizationManager.GetLocalizedValue("Fever", "FEVER!"));
    }

    [Fact]
    public void AppConfigSyncsAtStartAndOnFocusAfterTwentySeconds()
    {
        StartGame();
        RunUntil(() => Synced("app_config"));
        Assert.Equal("support@example.com", game.localDB.GetAppConfigString("support_mail"));
        Assert.Equal(4, game.localDB.GetAppConfigInt("review_after_sessions"));
        // A missing key gives an empty string, or the default that is passed in.
        Assert.Equal("", game.localDB.GetAppConfigString("missing"));
        Assert.Equal(7, game.localDB.GetAppConfigInt("missing", 7));

        // On the server, the first row gets the value 45 and a newer change time, and the third
        // row is removed. After the next sync, interstitial_interval reads 45 and support_mail is
        // empty.
        server.appConfig[0].val = "45";
        server.appConfig[0].changed = "2021-01-01 00:00:00";
        server.appConfig.RemoveAt(2);
        // Focus 10 seconds after the start sync sends no request, since fewer than 20 seconds have
        // passed; 11 more seconds make 21, and the next focus syncs.
        int posts = server.requests;
        Engine.RunSeconds(10);
        Engine.SendMessage(game.gameObject, "OnApplicationFocus", true);
        Engine.RunFrames(5);
        Assert.Equal(posts, server.requests);
        Engine.RunSeconds(11);
        Engine.SendMessage(game.gameObject, "OnApplicationFocus", true);
        RunUntil(() => game.localDB.GetAppConfigInt("interstitial_interval") == 45);
        Assert.Equal("", game.localDB.GetAppConfigString("support_mail"));
        Assert.Equal("2021-01-01 00:00:00", game.localDB.GetVersion("app_config"));
    }

    static WWWFormWithChecksum Form()
    {
        WWWFormWithChecksum form = new WWWFormWithChecksum();
        form.AddField("language", "sv");
        form.AddField("last_sync", "2019-01-01 00:00:00");
        return form;
    }

    [Fact]
    public void PostSignsItsFieldsAndHandsTheAnswerOrTheError()
    {
        JSONNode answer = null;
        // The answer arrives as parsed JSON with status 1 and the Swedish start text.
        RSPostServer.Post(server.Url + "sync_localization.php", Form(), (json, www, form) => answer = json);
        RunUntil(() => answer != null);
        Assert.Equal(1, answer["status"].AsInt);
        Assert.Equal("TRYCK FÖR ATT STARTA", (string)answer["items"][0]["val"]);

        string secret = RSPostServer.secret;
        // The secret is restored right after Post and the answer is still 403, so the checksum is
        // made when Post is called; the error text starts with the status code.
        RSPostServer.secret = "not the secret";
        string error = null;
        RSPostServer.Post(server.Url + "sync_localization.php", Form(), (json, www, form) => { }, (www, form) => error = www.error);
        RSPostServer.secret = secret;
        RunUntil(() => error != null);
        Assert.StartsWith("403", error);
    }

    [Fact]
    public void FailedPostsWithAlertsWaitInTheQueueAndResumeFromItsHead()
    {
        string secret = RSPostServer.secret;
        RSPostServer.secret = "not the secret";
        // With alerts on, the failed post stays at the head of the queue, marked failed. A later
        // post waits idle behind it and is not sent, so the server has seen one request.
        RSPostServer.Post(server.Url + "sync_localization.php", Form(), true);
        RunUntil(() => RSPostServer.queue.Count == 1 && RSPostServer.queue[0].state == RSPostServer.State.failed);
        RSPostServer.Post(server.Url + "sync_app_config.php", Form(), true);
        Assert.Equal(2, RSPostServer.queue.Count);
        Assert.Equal(RSPostServer.State.idle, RSPostServer.queue[1].state);
        Assert.Equal(1, server.requests);

        RSPostServer.secret = secret;
        // With the right secret, CheckResumePosting sends the queue again from its head; both
        // posts succeed and leave the queue, for three requests in all.
        RSPostServer.CheckResumePosting();
        RunUntil(() => RSPostServer.queue.Count == 0);
        Assert.Equal(3, server.requests);
    }
}
