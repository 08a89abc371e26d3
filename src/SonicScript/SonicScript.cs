/*
 * Turns the player into a fast, physics-driven character through a GTA Script. Key and mouse
 * handlers switch modes and trigger moves, and a 50 ms tick drives both the tornado and the custom
 * movement. While the mode is on, each tick turns the movement keys into a camera-relative
 * direction, decides whether the character is grounded, and then either pushes it along the ground
 * or steers it through the air. Vertical motion lives in airVel instead of being left to the game,
 * so the jump, attack and air methods all work by rewriting airVel and the jumpType state. The
 * tornado runs on its own timer, whether or not the mode is on.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using GTA;
using GTA.Native;

public class SonicScript : Script {
    Model sonicModel;
    SkinTemplate SavedSkin;
    /// <summary>
    /// Snapshot of peds taken when the tornado key is pressed; PullPoint keeps working on this same
    /// set for the whole tornado.
    /// </summary>
    Ped[] tornadoPeds;
    /// <summary>
    /// Homing-attack target chosen by DoAttack and chased each tick by DoJumpAttack while jumpType
    /// is 3.
    /// </summary>
    Ped targetPed;
    Texture guiTex;

    bool useGui = true;
    bool showPedHealth = true;

    bool sonicSkin = false;
    bool sonicMode = false;

    bool animating = false;

    bool isGrounded = false, wasGrounded = false;
    /// <summary>
    /// Tornado tick counter; -1 means idle, and 0 or more means a tornado is running (BoostTick
    /// tests it against -0.5).
    /// </summary>
    float tornadoTimer = -1;
    bool jumped = false;
    /// <summary>
    /// Air state: 0 none, 1 after a ground jump, 2 after an air dash, 3 homing on targetPed, 4
    /// bounced off a hit; only 1 and 4 allow a dash or attack.
    /// </summary>
    int jumpType = 0;
    bool spinDash = false;

    Vector2 inputDir;
    /// <summary>
    /// Input direction, its rotation, camera yaw and the resulting world-space move direction, all
    /// rebuilt by DoInputs every tick.
    /// </summary>
    Vector3 iDir, iRot, camRot, icamDir;
    Vector2 hVel;
    /// <summary>
    /// Velocity owned by the script: its Z is lowered by gravity every tick and written back to the
    /// character, so jumps ignore the game's own gravity.
    /// </summary>
    Vector3 airVel;
    bool inputMove = false;

    void SonicScript_GraphicsEventHandler(object sender, GraphicsEventArgs e)
    {
        // Draws the overlay at 256x128 with alpha 150 of 255, only while both the GUI setting and
        // the mode are on.
        if (useGui)
            if (sonicMode)
                e.Graphics.DrawSprite(guiTex, 148f, 84f, 256f, 128f, 0f, Color.FromArgb(150, 255, 255, 255));
    }

    public SonicScript()
    {
        useGui = Settings.GetValueBool("UseGui", true);
        showPedHealth = Settings.GetValueBool("ShowPedHitHealth", true);
        sonicModel = Settings.GetValueModel("SonicModel", new Model("sonic"));
        // Skin is captured here and captured again in ChangeSkin just before switching to the
        // custom model.
        SavedSkin = (SkinTemplate)Player.Skin;
        KeyDown += SonicScript_KeyDown;
        KeyUp += SonicScript_KeyUp;
        MouseDown += SonicScript_MouseDown;
        // Every timer in this script counts ticks, so at 50 ms per tick the tornado's 51 ticks
        // last about 2.5 seconds.
        Interval = 50;
        Tick += BoostTick;
        // File.ReadAllBytes throws if the image is missing, so the script fails to construct
        // without it.
        guiTex = new Texture(File.ReadAllBytes(@".\Scripts\Sonic Files\SonicGui.png"));
        PerFrameDrawing += SonicScript_GraphicsEventHandler;
    }

    void SonicScript_MouseDown(object sender, GTA.MouseEventArgs e)
    {
        if (sonicMode)
            if (e.Button == MouseButtons.Left) {
                DoAttack();
            }
    }

    void SonicScript_KeyDown(object sender, GTA.KeyEventArgs e)
    {
        if (e.Key == Keys.Space)
            if (sonicMode)
                DoJump();
        // Settings are read again on every key press instead of being cached.
        if (e.Key == Settings.GetValueKey("StartKey", Keys.T))
            if (Game.isKeyPressed(Keys.LShiftKey)) {
                SonicStart();
            }
        // An empty ModelKey setting turns the skin toggle off entirely.
        if (Settings.GetValueString("ModelKey") != "")
            if (e.Key == Settings.GetValueKey("ModelKey", Keys.M))
                if (!Game.isKeyPressed(Keys.LShiftKey)) {
                    ChangeSkin();
                }
        // SpinKey is only checked when the key is not TornadoKey, because of the else.
        if (e.Key == Settings.GetValueKey("TornadoKey", Keys.M)) {
            if (Game.isKeyPressed(Keys.LShiftKey)) {
                animating = true;
                Player.Character.Animation.Play(new AnimationSet("sonic"), "whirlwind", 8.0f);
                tornadoPeds = World.GetPeds(Player.Character.Position + Player.Character.Direction * 2.0f, 4.0f);
                // Starting at 0 makes BoostTick call DoTornado from the next tick on.
                tornadoTimer = 0.0f;
            }
        }
        else if (e.Key == Settings.GetValueKey("SpinKey", Keys.G))
            if (Game.isKeyPressed(Keys.LShiftKey)) {
                Player.Character.Animation.Play(new AnimationSet("sonic"), "singlespin", 8.0f, AnimationFlags.Unknown01);
            }
    }

    void SonicScript_KeyUp(object sender, GTA.KeyEventArgs e) { }

    void ChangeSkin()
    {
        // The flag flips even when the model was not PLAYER and no switch happened, so the next
        // press then restores PLAYER.
        if (sonicSkin) {
            Player.Model = (Model)"PLAYER";
            Player.NeverGetsTired = false;
        }
        else {
            if (Player.Model == (Model)"PLAYER") {
                SavedSkin = (SkinTemplate)Player.Skin;
                Player.Model = sonicModel;
                Player.NeverGetsTired = true;
            }
        }
        sonicSkin = !sonicSkin;
    }

    void SonicStart()
    {
        if (sonicMode) {
            Game.DisplayText("Slowpoke Rodriguez....");
            Player.Character.PreventRagdoll = false;
            // Clearing tasks stops the looping custom animations left over from the mode.
            Player.Character.Task.ClearAllImmediately();
            sonicMode = false;
        }
        else {
            Game.DisplayText("Gotta Go Fast!!!");
            // Ragdoll is blocked while the mode is on; DoSonicMode turns the mode off if the
            // character ragdolls anyway.
            Player.Character.PreventRagdoll = true;
            sonicMode = true;
        }
    }

    public void BoostTick(Object sender, EventArgs e)
    {
        if (tornadoTimer > -0.5f)
            DoTornado();
        if (sonicMode) {
            DoSonicMode();
        }
    }

    void DoInputs()
    {
        int dirX = 0;
        int dirY = 0;
        if (Game.isGameKeyPressed(GameKey.MoveRight))
            dirX = 1;
        else if (Game.isGameKeyPressed(GameKey.MoveLeft))
            dirX = -1;
        if (Game.isGameKeyPressed(GameKey.MoveForward))
            dirY = 1;
        else if (Game.isGameKeyPressed(GameKey.MoveBackward))
            dirY = -1;

        // Diagonals come out at unit length, e.g. right+forward (1,1) becomes about (0.707,0.707).
        inputDir = Vector2.Normalize(new Vector2(dirX, dirY));
        inputMove = inputDir.Length() != 0;
        iDir = new Vector3(inputDir, 0.0f);
        iRot = Helper.DirectionToRotation(iDir, 0.0f);

        camRot = new Vector3(0.0f, 0.0f, Game.CurrentCamera.Rotation.Z);
        // Adding the input's yaw to the camera's yaw gives a world direction, so forward always
        // means away from the camera.
        icamDir = Helper.RotationToDirection(camRot + iRot);
    }

    void DoSonicMode()
    {
        DoInputs();

        if (Player.Character.isRagdoll) {
            Game.DisplayText("Slowpoke Rodriguez....");
            Player.Character.PreventRagdoll = false;
            sonicMode = false;
            airVel = Vector3.Zero;
            jumped = false;
            jumpType = 0;
        }

        // isGrounded still holds the previous tick's value here, so this runs on the tick after a
        // take-off or landing. A rising airVel is pushed onto the character; otherwise airVel
        // takes the real velocity so that walking off a ledge keeps momentum.
        if (wasGrounded != isGrounded) {
            if (airVel.Z > 0) Player.Character.Velocity = airVel;
            else airVel = Player.Character.Velocity;
            wasGrounded = isGrounded;
        }

        hVel = new Vector2(Player.Character.Velocity.X, Player.Character.Velocity.Y);
        // The character counts as grounded below 1.2 height above ground.
        isGrounded = Player.Character.HeightAboveGround < 1.2f;

        if (airVel.Z > 0) Player.Character.Velocity = airVel;
        // Gravity of 1.6 per tick, capped at a fall speed of 15: a jump at 15 starts to fall after
        // 10 ticks (15 - 10*1.6 = -1).
        airVel.Z -= 1.6f;
        if (airVel.Z < -15) airVel.Z = -15;

        if (isGrounded) {
            // The reset only fires once falling. Right after DoJump, Z is still positive, so a
            // jump that starts while grounded is not cancelled on the next tick.
            if (airVel.Z < 0) {
                airVel.Z = -0.5f;
                jumped = false;
                jumpType = 0;
            }
            if (hVel.Length() > 0.5f) {
                Player.Character.Heading = Helper.DirectionToHeading(new Vector3(Player.Character.Velocity.X, Player.Character.Velocity.Y, 0));
            }

            DoMove();
        }
        else {
            DoAir();
        }
    }

    void DoMove()
    {
        // Animation is chosen by horizontal speed: below 0.3 idle, below 12 run, below 20 runfast,
        // otherwise sprint.
        if (hVel.Length() < 0.3f) {
            if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "idle"))
                Player.Character.Animation.Play(new AnimationSet("sonic"), "idle", 8.0f, AnimationFlags.Unknown05);
        }
        else if (hVel.Length() < 12f) {
            if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "run"))
                Player.Character.Animation.Play(new AnimationSet("sonic"), "run", 8.0f, AnimationFlags.Unknown05);
        }
        else if (hVel.Length() < 20f) {
            if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "runfast"))
                Player.Character.Animation.Play(new AnimationSet("sonic"), "runfast", 8.0f, AnimationFlags.Unknown05);
        }
        else {
            if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "sprint"))
                Player.Character.Animation.Play(new AnimationSet("sonic"), "sprint", 8.0f, AnimationFlags.Unknown05);
        }
        Vector3 moveDir = icamDir;
        // A small downward part keeps the force pressing the character into the ground.
        moveDir.Z = -0.2f;
        // The push grows with speed, e.g. 16 gives 3+16/8=5 and 25 gives 3+25/5=8, so the
        // character keeps speeding up.
        float addDiv = hVel.Length() / 8.0f;
        if (hVel.Length() > 20f)
            addDiv = hVel.Length() / 5.0f;
        if (inputDir.Length() > 0) Player.Character.ApplyForce(moveDir * (3.0f + addDiv));
        // Copying horizontal velocity means that leaving the ground carries the running speed into
        // the air.
        airVel.X = Player.Character.Velocity.X;
        airVel.Y = Player.Character.Velocity.Y;
    }

    void DoSpeed()
    {
        // Pushes forward 12 and down 3 in the character's own frame while holding A/D turns it by
        // 10 degrees per call.
        Player.Character.ApplyForceRelative(new Vector3(0.0f, 12.0f, -3.0f));
        if (Game.isGameKeyPressed(GameKey.MoveLeft))
            Player.Character.Heading += 10;
        if (Game.isGameKeyPressed(GameKey.MoveRight))
            Player.Character.Heading -= 10;
    }

    void DoJump()
    {
        if (isGrounded) {
            jumped = true;
            jumpType = 1;
            // Keeps the current horizontal speed and launches upward at 15.
            airVel = new Vector3(hVel, 15.0f);
            Player.Character.Velocity = airVel;
            spinDash = false;
            if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "spinball"))
                Player.Character.Animation.Play(new AnimationSet("sonic"), "spinball", 8.0f, AnimationFlags.Unknown05);
        }
        else if (jumpType == 1 || jumpType == 4) {
            jumpType = 2;
            // Vertical speed is clamped to 0..3 so the dash travels mostly flat.
            if (airVel.Z > 3) airVel.Z = 3;
            else if (airVel.Z < 0) airVel.Z = 0;
            Vector3 newVel;
            if (inputMove)
                newVel = Vector3.Normalize(new Vector3(icamDir.X, icamDir.Y, 0.0f)) * 50.0f + new Vector3(0.0f, 0.0f, airVel.Z);
            else
                newVel = Player.Character.Direction * 50.0f;
            airVel = newVel;
            Player.Character.Velocity = airVel;
            Player.Character.Heading = Helper.DirectionToHeading(new Vector3(newVel.X, newVel.Y, 0));
            if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "spinball"))
                Player.Character.Animation.Play(new AnimationSet("sonic"), "spinball", 12.0f, AnimationFlags.Unknown05);
        }
    }

    void DoAttack()
    {
        if (!isGrounded) {
            // Attacks only in the air and only from jumpType 1 or 4, the same states that allow an
            // air dash.
            if (jumpType == 1 || jumpType == 4) {
                targetPed = null;
                Vector3 checkPos;
                Vector3 checkLook;
                if (inputMove) {
                    checkPos = Player.Character.Position + Vector3.Normalize(new Vector3(icamDir.X, icamDir.Y, 0.0f)) * 4.0f;
                    checkLook = Player.Character.Position + Vector3.Normalize(new Vector3(icamDir.X, icamDir.Y, 0.0f)) * 1.0f;
                }
                else {
                    checkPos = Player.Character.Position + Player.Character.Direction * 4.0f;
                    checkLook = Player.Character.Position + Player.Character.Direction * 1.0f;
                }
                // Peds are gathered within 10 of a point 4 ahead, then ranked by distance to a
                // point 1 ahead, so the closest ped in front wins.
                Ped[] arPeds = World.GetPeds(checkPos, 10.0f);
                if (arPeds.Length > 0) {
                    int pedNearest = -1;
                    for (int i = 0; i < arPeds.Length; i++) {
                        // The player's own character is skipped; pedNearest stays -1 when no other
                        // ped is found, and nothing changes.
                        if (arPeds[i] != Player.Character)
                            if (pedNearest != -1) {
                                if ((arPeds[i].Position - checkLook).Length() < (arPeds[pedNearest].Position - checkLook).Length())
                                    pedNearest = i;
                            }
                            else
                                pedNearest = i;
                    }
                    if (pedNearest != -1) {
                        targetPed = arPeds[pedNearest];
                        Vector3 dirToPed = targetPed.Position + Vector3.WorldUp * 0.6f - Player.Character.Position;
                        Player.Character.Heading = Helper.DirectionToHeading(new Vector3(dirToPed.X, dirToPed.Y, 0.0f));
                        // jumpType 3 makes DoAir call DoJumpAttack on each following tick.
                        jumpType = 3;
                        if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "spinball"))
                            Player.Character.Animation.Play(new AnimationSet("sonic"), "spinball", 12.0f, AnimationFlags.Unknown05);
                    }
                }
            }
        }
    }

    void DoJumpAttack()
    {
        if (isGrounded) {
            jumped = false;
            jumpType = 0;
        }
        else {
            if (!targetPed.isInVehicle()) {
                Vector3 dirToPed = targetPed.Position + Vector3.WorldUp * 0.6f - Player.Character.Position;
                // The chase velocity is the unnormalised offset times 16, so it scales with
                // distance: 5 away gives 80, and 1.6 away gives about 26.
                if (dirToPed.Length() > 1.5f) {
                    airVel = dirToPed * 16.0f;
                }
                else {
                    targetPed.ForceRagdoll(4000, true);
                    targetPed.ApplyForce(new Vector3(dirToPed.X * 14, dirToPed.Y * 14, 2.0f));
                    // A ped at 100 health or less takes 50; one above 100 takes only 5.
                    if (targetPed.Health <= 100)
                        targetPed.Health -= 50;
                    else
                        targetPed.Health -= 5;
                    if (showPedHealth)
                        Game.DisplayText("Ped Health: " + targetPed.Health);

                    // Bounces back 7 away from the facing direction and 8 up; jumpType 4 allows
                    // another dash or attack.
                    Vector3 newVel = -Player.Character.Direction * 7.0f;
                    newVel.Z = 8;
                    airVel = newVel;
                    jumpType = 4;
                }
            }
            else {
                Vector3 dirToPed = targetPed.CurrentVehicle.Position + Vector3.WorldUp * 0.6f - Player.Character.Position;
                // Vehicles use a larger contact radius of 3.5 and are only pushed, not damaged.
                if (dirToPed.Length() > 3.5f) {
                    airVel = dirToPed * 16.0f;
                }
                else {
                    targetPed.CurrentVehicle.ApplyForce(new Vector3(dirToPed.X * 14, dirToPed.Y * 14, 2.0f));
                    Vector3 newVel = -Player.Character.Direction * 7.0f;
                    newVel.Z = 8;
                    airVel = newVel;
                    jumpType = 4;
                }
            }
        }
    }

    void DoAir()
    {
        if (jumped) {
            // After a bounce, bounceback plays while rising and goingdown plays once falling.
            if (jumpType == 4) {
                if (airVel.Z <= 0) {
                    if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "goingdown"))
                        Player.Character.Animation.Play(new AnimationSet("sonic"), "goingdown", 8.0f, AnimationFlags.Unknown05);
                }
                else {
                    if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "bounceback"))
                        Player.Character.Animation.Play(new AnimationSet("sonic"), "bounceback", 12.0f);
                }
            }
            else {
                if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "spinball"))
                    Player.Character.Animation.Play(new AnimationSet("sonic"), "spinball", 12.0f, AnimationFlags.Unknown05);
            }
        }
        else {
            if (airVel.Z > 0) {
                if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "goingup"))
                    Player.Character.Animation.Play(new AnimationSet("sonic"), "goingup", 12.0f, AnimationFlags.Unknown05);
            }
            else {
                if (!Player.Character.Animation.isPlaying(new AnimationSet("sonic"), "goingdown"))
                    Player.Character.Animation.Play(new AnimationSet("sonic"), "goingdown", 12.0f, AnimationFlags.Unknown05);
            }
        }
        if (jumpType == 3)
            DoJumpAttack();
        else if (inputMove)
            airVel += new Vector3(icamDir.X, icamDir.Y, 0.0f);
        // Written every airborne tick, so airVel fully replaces the game's own motion while off
        // the ground.
        Player.Character.Velocity = airVel;
    }

    void DoTornado()
    {
        tornadoTimer++;
        // The player is held in place for the whole tornado.
        Player.Character.Velocity = Vector3.Zero;
        // Peds are pulled on ticks 11 through 44; at tick 51 the timer goes back to idle.
        if (tornadoTimer > 10 && tornadoTimer < 45) {
            PullPoint();
        }

        if (tornadoTimer > 50) {
            tornadoTimer = -1;
            animating = false;
        }
    }

    void PullPoint()
    {
        // The pull point is 2 ahead of the player on the horizontal plane.
        Vector3 pullPos = Player.Character.Position + new Vector3(Player.Character.Direction.X, Player.Character.Direction.Y, 0.0f) * 2.0f;
        foreach (Ped aPed in tornadoPeds) {
            if (aPed != Player.Character) {
                // Apply a force to all peds in that area in that direction
                aPed.PreventRagdoll = false;
                aPed.ForceRagdoll(2000, true);
                Vector3 vectorTo = pullPos - aPed.Position;
                // (-y, x) is the offset turned 90 degrees in the XY plane, so peds circle the
                // point as they are drawn in.
                Vector3 vectorTurn = new Vector3(-vectorTo.Y, vectorTo.X, 0.0f);
                // Sets velocity to 12 toward the point plus 20 sideways, overriding the ped's own
                // motion.
                aPed.Velocity = Vector3.Normalize(vectorTo) * 12 + Vector3.Normalize(vectorTurn) * 20;
                aPed.ApplyForce(Vector3.Normalize(vectorTurn) * 3.0f, Vector3.WorldNorth);
            }
        }
    }
}
