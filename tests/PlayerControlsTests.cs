/*
 * Checks PlayerControls through the example host by rebuilding the scene, driving it with
 * Program.Run lines and reading back positions, the player's child clones, the enabled class icons
 * and the live objects in NetworkServer.spawned. xUnit makes a new instance for each test, so the
 * constructor runs before each one and resets the static PlayerControls switches, which Build's
 * Reset leaves alone. The expected numbers follow from the fixed step of 0.02 s, so 50 steps are
 * one second.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Each test starts the example's scene and types input lines into it, as a person would.
public class PlayerControlsTests
{
    /// <summary>
    /// These are local offsets printed the way Vector3.ToString prints them, matching the hands
    /// Build places and the player's own origin.
    /// </summary>
    const string RightHand = " (0.50, 0.00, 0.30)";
    const string LeftHand = " (-0.50, 0.00, 0.30)";
    const string OnPlayer = " (0.00, 0.00, 0.00)";

    PlayerControls player;

    public PlayerControlsTests()
    {
        PlayerControls.newPlayerClass = "Juggernaut";
        PlayerControls.escMenu = false;
        PlayerControls.devToolFly = false;
        Program.Build();
        player = Program.player;
    }

    Vector3 Position
    {
        get { return player.transform.position; }
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.05f, "expected " + expected + ", was " + actual);
    }

    /// <summary>
    /// Only the direct children whose names end in "(Clone)" are kept, in child order, so the
    /// markers Build made are left out.
    /// </summary>
    string[] Gear()
    {
        return player.transform.Cast<Transform>().Where(c => c.gameObject.name.EndsWith("(Clone)"))
            .Select(c => c.gameObject.name + " " + c.localPosition).ToArray();
    }

    /// <summary>
    /// Destroyed objects are dropped through Object's implicit bool.
    /// </summary>
    static GameObject[] Spawned(string name)
    {
        return NetworkServer.spawned.Where(g => g && g.name == name).ToArray();
    }

    [Fact]
    public void StartsAsAJuggernautOnTheGroundWithTheCameraFollowing()
    {
        Program.Run("");
        Assert.Same(player.transform, CameraController.target);
        Assert.Equal("player", player.playerName.text);
        Assert.Equal(new[] { "Juggernaut" }, Program.Icons());
        Assert.Equal(new[] { "JuggernautSword(Clone)" + RightHand, "Default(Clone)" + OnPlayer }, Gear());
        Near(new Vector3(0, 6, -8) + Position, Program.mainCamera.transform.position);
    }

    [Fact]
    public void WalksStrafesAndTurnsAlongItsFacing()
    {
        // Fifty steps are 1 s: an axis of 0.05 is expected to move nothing and a full axis 8
        // units; 30 steps of turning make a quarter turn to face +x, after which forward moves
        // along x and a left strafe along z.
        Program.Run("50 LeftVertical=0.05");
        Near(new Vector3(0, 1, 0), Position);
        Program.Run("50 LeftVertical=1");
        Near(new Vector3(0, 1, 8), Position);
        Program.Run("30 RightHorizontal=1");
        Near(new Vector3(1, 0, 0), player.transform.forward);
        Program.Run("50 LeftVertical=1");
        Near(new Vector3(8, 1, 8), Position);
        Program.Run("50 LeftHorizontal=-1");
        Near(new Vector3(8, 1, 16), Position);
    }

    [Fact]
    public void JumpsKeepsItsForwardSpeedInTheAirAndLands()
    {
        // The jump step and the 20 steps after it make 21 steps at 8 units a second, so 3.36 along
        // z, while the sideways axis moves nothing in the air.
        Program.Run("LeftVertical=1 Space");
        Program.Run("20 LeftHorizontal=1");
        Assert.True(Position.y > 5);
        Near(new Vector3(0, Position.y, 21 * 8 * Time.deltaTime), Position);
        Program.Run("60");
        float landed = Position.z;
        Assert.InRange(Position.y, 0, player.moveSetting.distToGrounded);
        Program.Run("10");
        Near(new Vector3(0, Position.y, landed), Position);
        Near(Vector3.zero, player.GetComponent<Rigidbody>().velocity);
        // With half a fixed step per frame, the Space frame runs no FixedUpdate; the next frame
        // reaches one, and the test expects the press to have been kept until then.
        PlayerLoop.frameTime = Time.deltaTime / 2;
        Program.Run("Space");
        Program.Run("");
        Assert.True(player.GetComponent<Rigidbody>().velocity.y > 0, "a press on a frame with no fixed step was lost");
    }

    [Fact]
    public void FliesWithTheDevToolWithoutGroundUnderIt()
    {
        // Fifty steps on ZXAxis lift the player 8 units, from y = 1 to 9, and the test expects it
        // to stay at that height while it moves.
        Program.Run("fly=1 50 ZXAxis=1");
        Near(new Vector3(0, 9, 0), Position);
        Program.Run("50 LeftVertical=1 LeftHorizontal=1");
        Near(new Vector3(8, 9, 8), Position);
    }

    [Fact]
    public void EscMenuStopsWalkingAndTurningButNotFalling()
    {
        Program.Run("Space");
        Program.Run("esc=1 80 LeftVertical=1 RightHorizontal=1");
        Assert.InRange(Position.y, 0, player.moveSetting.distToGrounded);
        Near(new Vector3(0, Position.y, 0), Position);
        Near(Vector3.forward, player.transform.forward);
    }

    [Fact]
    public void RemotePlayerGetsItsNameAndIgnoresTheInput()
    {
        player.isLocalPlayer = false;
        Program.Run("50 LeftVertical=1 mouse0");
        Assert.Equal("player", player.playerName.text);
        Near(new Vector3(0, 1, 0), Position);
        Assert.Empty(NetworkServer.spawned);
    }

    [Fact]
    public void EachClassShowsItsIconWithItsWeaponsAndModel()
    {
        string[][] classes =
        {
            new[] { "Juggernaut", "JuggernautSword(Clone)" + RightHand, "Default(Clone)" + OnPlayer },
            new[] { "Berserker", "BerserkerSword(Clone)" + RightHand, "BerserkerSword(Clone)" + LeftHand, "Default(Clone)" + OnPlayer },
            new[] { "Marksman", "Bow(Clone)" + LeftHand, "Default(Clone)" + OnPlayer },
            new[] { "Pyromancer", "PyromancerStaff(Clone)" + RightHand, "Default(Clone)" + OnPlayer },
            new[] { "WhiteMage", "WhiteMageStaff(Clone)" + RightHand, "WhiteMage(Clone)" + OnPlayer },
            new[] { "Juggernaut", "JuggernautSword(Clone)" + RightHand, "Default(Clone)" + OnPlayer },
        };
        foreach (string[] expected in classes)
        {
            Program.Run("class=" + expected[0]);
            Assert.Equal(expected[0], player.playerClass);
            Assert.Equal(new[] { expected[0] }, Program.Icons());
            Assert.Equal(expected.Skip(1), Gear());
        }
    }

    [Fact]
    public void LeavingAClassTakesOffAllItsGear()
    {
        Program.Run("class=Berserker");
        Program.Run("50 LeftVertical=1");
        // The first spawned sword is taken to be the right hand's and the second the left's, and
        // both are checked after 50 steps of walking.
        GameObject[] swords = Spawned("BerserkerSword(Clone)");
        Near(player.bodyLocation.rightHand.position, swords[0].transform.position);
        Near(player.bodyLocation.leftHand.position, swords[1].transform.position);
        Program.Run("class=Marksman");
        Assert.Empty(Spawned("BerserkerSword(Clone)"));
        Assert.Empty(Spawned("JuggernautSword(Clone)"));
        Assert.Equal(new[] { "Bow(Clone)", "Default(Clone)" }, NetworkServer.spawned.Where(g => g).Select(g => g.name));
    }

    [Fact]
    public void AutoAttackHitsInFrontOrShootsForwardAndWaitsForItsCooldown()
    {
        // One press spawns one hit at the melee point; it stays for 23 more steps, and a press on
        // the 25th step finds it gone and spawns none, because the cooldown has not yet run out.
        Program.Run("mouse0");
        Near(player.bodyLocation.melee.position, Spawned("JuggernautAuto(Clone)").Single().transform.position);
        Program.Run("23");
        Assert.Single(Spawned("JuggernautAuto(Clone)"));
        Program.Run("mouse0");
        Assert.Empty(Spawned("JuggernautAuto(Clone)"));
        Program.Run("40");
        Program.Run("class=Marksman 30 RightHorizontal=1");
        Program.Run("mouse0");
        Program.Run("49");
        GameObject shot = Spawned("MarksmanAuto(Clone)").Single();
        // After 1 s the shot is expected 12 units along +x from the left hand, the way the player
        // faces after the turn.
        Near(player.bodyLocation.leftHand.position + new Vector3(12, 0, 0), shot.transform.position);
        Program.Run("50");
        Assert.False(shot);
    }

    [Fact]
    public void WhiteMageCastsItsSpellForwardButNotUnderTheEscMenu()
    {
        PlayerControls.newPlayerClass = "WhiteMage";
        // While the esc menu is up, the spell key spawns nothing; once the menu is closed, one
        // spell travels 12 units along z in 1 s and is gone 1 s later.
        Program.Run("esc=1 OneKey");
        Assert.Empty(Spawned("WhiteMageOne(Clone)"));
        Program.Run("esc=0 OneKey");
        Program.Run("49");
        GameObject spell = Spawned("WhiteMageOne(Clone)").Single();
        Near(player.bodyLocation.leftHand.position + new Vector3(0, 0, 12), spell.transform.position);
        Program.Run("50");
        Assert.False(spell);
    }
}
