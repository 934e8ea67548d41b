/*
 * Runs one server and one or two clients through the World harness to check the account flow end
 * to end. Each test sends text commands to a client and then polls until that client's screen dump
 * or its "msgText" label shows the expected panel or message. Saved accounts are checked by
 * reading the server's PlayerPrefs through Server.Run. Each test builds its own World, which gives
 * it a fresh port and temporary data folders, and the using block disposes it.
 */
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

/// <summary>The server, the connection and the accounts: register, log in, kick off, log out, drop, restart.</summary>
public class NetworkTests
{
    /// <summary>
    /// Returns the client's message label text; assertions compare it exactly, so any change in
    /// wording breaks them.
    /// </summary>
    private static string Message(World w, UnityEngine.Hosting.Engine e)
    {
        return w.Get<Text>(e, "msgText").text;
    }

    [Fact]
    public void ServerAcceptsAClientWhichShowsTheLoginPanel()
    {
        using (World w = new World(1))
        {
            // A new client must reach the login panel without any command, within 10 seconds of
            // game time.
            w.Until(() => w.Shows(w.A, "LoginPanel"), 10, "login panel");
            Assert.DoesNotContain("LobbyPanel", w.Screen(w.A));
        }
    }

    [Fact]
    public void RegisterOpensTheLobbyAndSavedCredentialsLogInByThemselves()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "alice");
            Assert.Equal("A new account is registered", Message(w, w.A));
            Assert.Contains("xpText: 0", w.Screen(w.A));

            // The new engine reuses the "client0" folder and the same address, so it finds the
            // saved credentials and reaches the lobby with no login command.
            w.A.Dispose();
            w.Clients[0] = w.Start("127.0.0.2", "client0");
            w.Until(() => w.Shows(w.A, "LobbyPanel"), 10, "automatic login");
            Assert.DoesNotContain("LoginPanel", w.Screen(w.A));
        }
    }

    [Fact]
    public void WrongPasswordAndEmptyFieldsAreRefused()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "bob", "right");
            w.Do(w.A, "logout");
            w.Do(w.A, "confirm");
            w.Until(() => w.Shows(w.A, "LoginPanel"), 10, "login panel");

            w.Do(w.A, "login bob");
            // This is asserted with no stepping, so the refusal for a missing field must be set
            // during the command itself.
            Assert.Equal("Please enter an account and a password", Message(w, w.A));

            w.Do(w.A, "login bob wrong");
            w.Until(() => Message(w, w.A) == "Wrong password", 10, "refusal");
            // Extra frames give a late lobby switch the chance to appear before the negative
            // check.
            w.Step(15);
            Assert.DoesNotContain("LobbyPanel", w.Screen(w.A));

            w.Do(w.A, "login bob right");
            w.Until(() => w.Shows(w.A, "LobbyPanel"), 10, "lobby");

            // The server keeps a salted hash, not the password; one saved in plain before that still logs in, and is hashed then.
            Assert.NotEqual("right", w.Server.Run(() => PlayerPrefs.GetString("bob_password")));
            // The key is the account id plus "_password", the same form as bob's, so this creates
            // account "old" with a plain stored password.
            w.Server.Run(() => PlayerPrefs.SetString("old_password", "plain"));
            w.Do(w.A, "logout");
            w.Do(w.A, "confirm");
            w.Login(w.A, "old", "plain");
            Assert.NotEqual("plain", w.Server.Run(() => PlayerPrefs.GetString("old_password")));
        }
    }

    [Fact]
    public void LoginFromElsewhereKicksTheFirstClientOff()
    {
        using (World w = new World(2))
        {
            w.Login(w.A, "carol");
            w.Until(() => w.Shows(w.B, "LoginPanel"), 10, "second login panel");
            // B logs in to the account A already holds, so A is the one that gets kicked.
            w.Do(w.B, "login carol pw");

            w.Until(() => Message(w, w.A) == "Your account was logged in from another device", 10, "kick-off");
            Assert.Contains("LoginPanel", w.Screen(w.A));
            Assert.DoesNotContain("LobbyPanel", w.Screen(w.A));
            w.Until(() => Message(w, w.B) == "This account was logged in elsewhere: log in again", 10, "notice");

            // B's first attempt only produced the notice; a second login is needed to reach the
            // lobby.
            w.Do(w.B, "login carol pw");
            w.Until(() => w.Shows(w.B, "LobbyPanel"), 10, "second lobby");
        }
    }

    [Fact]
    public void LogoutAsksFirstThenSavesTheAccount()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "dave");
            w.Do(w.A, "exchange 7");
            w.Until(() => w.Shows(w.A, "ptText: 7"), 10, "exchange");

            w.Do(w.A, "logout");
            Assert.Contains("Do you want to log out?", w.Screen(w.A));
            w.Do(w.A, "confirm");
            w.Until(() => w.Shows(w.A, "LoginPanel"), 10, "login panel");

            // After logging out and back in, the points come back as 7, which shows the logout
            // saved them.
            w.Do(w.A, "login dave pw");
            w.Until(() => w.Shows(w.A, "ptText: 7"), 10, "saved exchange");
        }
    }

    [Fact]
    public void DroppedClientIsSavedAndAccountsSurviveAServerRestart()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "erin");
            w.Do(w.A, "exchange 5");
            w.Until(() => w.Shows(w.A, "ptText: 5"), 10, "exchange");

            // quit disconnects by itself: the quit engine is no longer stepped, nor disposed before the check
            Engine quit = w.A;
            w.Do(quit, "quit");
            Assert.True(quit.QuitRequested);
            // Clearing the slot drops the engine from World.Engines, so Step no longer runs it and
            // World.Dispose skips it.
            w.Clients[0] = null;
            // These 30 frames are one second of game time, giving the server time to notice the
            // drop and save.
            w.Step(30);
            // The new server uses the same "server" folder, so erin's account must come from disk.
            w.RestartServer();
            quit.Dispose();

            // A new address and folder carry no saved credentials, so Login has to go through the
            // login panel.
            w.Clients[0] = w.Start("127.0.0.3", "other");
            w.Login(w.A, "erin");
            Assert.Contains("ptText: 5", w.Screen(w.A));
        }
    }
}
