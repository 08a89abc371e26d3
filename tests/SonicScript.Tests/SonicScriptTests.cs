// Each test starts the real SonicScript in a game folder, as the host does, and drives it through the
// stand-in's keys, clicks and ticks.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

public class SonicScriptTests {
    /// <summary>
    /// This is the test binary's folder, which holds the shipped Scripts folder, including
    /// Scripts\Sonic Files\SonicGui.png that Start copies.
    /// </summary>
    static readonly string GameFolder = AppDomain.CurrentDomain.BaseDirectory;
    SonicScript script;
    /// <summary>
    /// This is read again on each use because Game.Reset replaces LocalPlayer, and with it the ped.
    /// </summary>
    Ped Player => Game.LocalPlayer.Character;

    // With settings other than the shipped ini, in a game folder of its own.
    void Start(string ini = null)
    {
        // Game and World are static, so held keys, texts, peds, vehicles and the player left by an
        // earlier test are cleared first.
        Game.Reset();
        // Without an ini, the script reads the shipped Scripts\SonicScript.ini relative to this
        // folder.
        Environment.CurrentDirectory = GameFolder;
        if (ini != null) {
            // A fresh temporary folder per custom ini keeps tests from overwriting each other's
            // settings, and the HUD image is copied in so that only the ini differs from the
            // shipped folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Directory.CreateDirectory(Path.Combine("Scripts", "Sonic Files"));
            File.WriteAllText(Path.Combine("Scripts", "SonicScript.ini"), ini);
            File.Copy(Path.Combine(GameFolder, "Scripts", "Sonic Files", "SonicGui.png"), Path.Combine("Scripts", "Sonic Files", "SonicGui.png"));
        }
        script = new SonicScript();
    }

    // Holds the keys in order, then lets them go.
    void Press(params Keys[] keys)
    {
        foreach (Keys key in keys) script.Press(key);
        // Keys are released in reverse, so a modifier such as LShiftKey is still held while the
        // second key goes down and up.
        foreach (Keys key in keys.Reverse()) script.Release(key);
    }

    void StartSonicMode(string ini = null)
    {
        Start(ini);
        Press(Keys.LShiftKey, Keys.T);
        // One tick lets the mode take effect and draws one frame, which HudIsDrawnInSonicMode then
        // inspects.
        script.Run(1);
    }

    void JumpAndAttack()
    {
        Press(Keys.Space);
        // Two 50 ms ticks get the player off the ground before the click, since the homing attack
        // needs a jump.
        script.Run(2);
        script.Click();
        // Ten ticks (500 ms) give the attack time to reach the target.
        script.Run(10);
    }

    [Fact]
    public void Load()
    {
        Start();
        Assert.Equal(50, script.Interval);
        Assert.Equal(Keys.T, script.Settings.GetValueKey("StartKey", Keys.None));
        script.Run(1);
        Assert.Empty(Game.LastFrame.Sprites);
    }

    [Fact]
    public void SonicModeStopsRagdollUntilItEnds()
    {
        StartSonicMode();
        Assert.Equal("Gotta Go Fast!!!", Game.Texts.Last());
        Player.ForceRagdoll(3000, true);
        Assert.False(Player.isRagdoll);
        Press(Keys.LShiftKey, Keys.T);
        Assert.Equal("Slowpoke Rodriguez....", Game.Texts.Last());
        Assert.Null(Player.Animation.Playing);
        Player.ForceRagdoll(3000, true);
        Assert.True(Player.isRagdoll);
    }

    [Fact]
    public void SonicSkinNeverTires()
    {
        Start();
        Press(Keys.M);
        // Model == compares names ignoring case, so "sonic" matches however the script spells it.
        Assert.True(Game.LocalPlayer.Model == new Model("sonic") && Game.LocalPlayer.NeverGetsTired);
        Press(Keys.M);
        Assert.True(Game.LocalPlayer.Model == (Model)"PLAYER" && !Game.LocalPlayer.NeverGetsTired);
    }

    [Fact]
    public void RunGoesThroughTheSpeedBandsAlongTheHeldDirection()
    {
        StartSonicMode();
        script.Press(Keys.D);
        // Distinct keeps first-seen order, so over 40 ticks (2 s) this checks that the animations
        // come in this order, not just that they occur.
        var seen = Enumerable.Range(0, 40).Select(i => { script.Run(1); return Player.Animation.Playing; }).Distinct();
        Assert.Equal(new[] { "sonic/idle", "sonic/run", "sonic/runfast", "sonic/sprint" }, seen);
        Assert.True(Player.Velocity.X > 20 && Math.Abs(Player.Velocity.Y) < 0.1);
        // Direction.X near 1 means a heading near -90: RotationToDirection gives (-sin(-90°),
        // cos(-90°)) = (1, 0), so D turns the player toward +X.
        Assert.True(Player.Direction.X > 0.99);
        script.Release(Keys.D);
        script.Run(40);
        Assert.Equal("sonic/idle", Player.Animation.Playing);
    }

    [Fact]
    public void JumpDashesInTheAirAndLands()
    {
        StartSonicMode();
        Press(Keys.Space);
        // This is checked right after the key press, before any tick, so it is the jump's launch
        // speed.
        Assert.Equal(15, Player.Velocity.Z);
        script.Run(2);
        Assert.True(Player.HeightAboveGround > 1.2f);
        Assert.Equal("sonic/spinball", Player.Animation.Playing);
        script.Press(Keys.D);
        script.Run(1);
        Press(Keys.Space);
        Assert.Equal(50, Player.Velocity.X, 3);
        script.Release(Keys.D);
        script.Run(40);
        // Entity.Step clamps Z back to 1 on landing, so this is exact.
        Assert.Equal(1, Player.Position.Z);
        Assert.Equal("sonic/idle", Player.Animation.Playing);
    }

    [Fact]
    public void FallingWithoutAJumpGoesDown()
    {
        StartSonicMode();
        // The player is lifted to Z = 10 without a jump, so it falls rather than spinning.
        Player.Position = new Vector3(0, 0, 10);
        script.Run(2);
        Assert.Equal("sonic/goingdown", Player.Animation.Playing);
    }

    [Fact]
    public void HomingAttackHitsThePedAndBouncesBack()
    {
        StartSonicMode();
        Ped ped = World.AddPed(0, 5);
        JumpAndAttack();
        // The first hit takes 5 of the default 200 health.
        Assert.Equal("Ped Health: 195", Game.Texts.Last());
        Assert.True(ped.isRagdoll && ped.Velocity.Y > 0);
        Assert.Equal("sonic/goingdown", Player.Animation.Playing);
        script.Click();
        script.Run(10);
        Assert.Equal(190, ped.Health);
    }

    [Fact]
    public void HomingAttackTakesFiftyFromAWeakPedAndHidesHealthWhenSetSo()
    {
        StartSonicMode("ShowPedHitHealth=false");
        Ped ped = World.AddPed(0, 5, 100);
        JumpAndAttack();
        Assert.Equal(50, ped.Health);
        Assert.DoesNotContain(Game.Texts, t => t.StartsWith("Ped Health"));
    }

    [Fact]
    public void HomingAttackPicksThePedNearestThePointAheadAndNeedsAJump()
    {
        StartSonicMode();
        // The far ped stands at Y = 5.5 and the near one at Y = 2, and only the near one is meant
        // to be hit.
        Ped far = World.AddPed(0, 5.5f), near = World.AddPed(0, 2);
        script.Click();
        script.Run(10);
        // A click without a jump leaves the near ped untouched.
        Assert.Equal(200, near.Health);
        JumpAndAttack();
        Assert.Equal(195, near.Health);
        Assert.Equal(200, far.Health);
    }

    [Fact]
    public void HomingAttackOnADriverPushesTheVehicle()
    {
        StartSonicMode();
        Ped driver = World.AddCar(0, 6);
        JumpAndAttack();
        // A driver's Position is its vehicle's, so the hit moves the car from Y = 6 past 7 while
        // the driver's health stays at 200.
        Assert.True(driver.CurrentVehicle.Position.Y > 7);
        Assert.Equal(200, driver.Health);
    }

    [Fact]
    public void TornadoSwirlsNearbyPedsFromTheEleventhToTheFortyFourthTick()
    {
        Start();
        Ped ped = World.AddPed(0, 3);
        Press(Keys.LShiftKey, Keys.M);
        Assert.Equal("sonic/whirlwind", Player.Animation.Playing);
        script.Run(10);
        Assert.False(ped.isRagdoll);
        // At 50 ms a tick, the 11th tick ends at 550 ms, the first to catch the ped.
        script.Run(1);
        Assert.True(ped.isRagdoll && ped.Velocity.Length() > 20);
        script.Run(33);
        float swirl = ped.Velocity.Length();
        script.Run(1);
        // After tick 44 nothing pushes the ped, so Entity.Step's ground slowing scales its
        // velocity by 1 − 4 × 0.05 = 0.8, well under the 0.9 bound.
        Assert.True(ped.Velocity.Length() < swirl * 0.9f);
        script.Run(5);
        Player.Velocity = new Vector3(0, 5, 0);
        script.Run(1);
        // Ground slowing alone would leave 4 of the 5 units/s, so the 51st tick still holds the
        // player still, and the 52nd no longer does.
        Assert.Equal(0, Player.Velocity.Length());
        Player.Velocity = new Vector3(0, 5, 0);
        script.Run(1);
        Assert.NotEqual(0, Player.Velocity.Length());
    }

    [Fact]
    public void Spin()
    {
        Start();
        Press(Keys.LShiftKey, Keys.G);
        Assert.Equal("sonic/singlespin", Player.Animation.Playing);
    }

    [Fact]
    public void KnockedOutDropsOutOfSonicMode()
    {
        Start();
        Player.ForceRagdoll(3000, true);
        Press(Keys.LShiftKey, Keys.T);
        script.Run(1);
        Assert.Equal("Slowpoke Rodriguez....", Game.Texts.Last());
        script.Run(1);
        // The second tick shows that no HUD sprite is drawn once the player has dropped out.
        Assert.Empty(Game.LastFrame.Sprites);
    }

    [Fact]
    public void HudIsDrawnInSonicMode()
    {
        StartSonicMode();
        // Each sprite is recorded by Graphics.DrawSprite as "x,y widthxheight rotation r alpha a".
        Assert.Equal(new[] { "148,84 256x128 rotation 0 alpha 150" }, Game.LastFrame.Sprites);
    }

    [Fact]
    public void SettingsTurnOffTheHudAndTheModelKey()
    {
        // "\n" separates ini lines, and ModelKey is given an empty value, after which M must leave
        // the model as PLAYER.
        StartSonicMode("UseGui=false\nModelKey=");
        Assert.Empty(Game.LastFrame.Sprites);
        Press(Keys.M);
        Assert.True(Game.LocalPlayer.Model == (Model)"PLAYER");
    }
}
