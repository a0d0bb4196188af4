/*
 * Drives a player avatar through a voxel level each frame. It takes keyboard, touch joystick or
 * virtual-axis input, or steers toward a clicked target outside the maze mode, then applies its
 * own velocity with gravity, jump and ice rules. Collisions are resolved axis by axis against the
 * world's voxel volume through ClipCheck, and world z points down, so gravity is positive z and
 * jumps are negative z. Voxel contacts, death-tagged triggers and falling past z 20 lead to death
 * or a restart of the active MazeMaker or GameKit, while Win, Lose and the Die coroutine set the
 * _winning and _dying flags that halt movement. MasterAudio loops and one-shot voice clips follow
 * landing, sliding, lava and ice proximity, and trigger contacts only arrive after
 * AddOrRemoveTriggerEvents(true).
 */
using System.Collections;
using DarkTonic.MasterAudio;
using CyneRa.Legacy.MiniGameKit;
using CyneRa.Maker3DStartScene;
using PicaVoxel;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Expects Hero and Animator components on the same object; Awake caches both, and the
    /// voice-name properties and most of Update rely on them being present.
    /// </summary>
    public class MazeAvatar : MonoBehaviour
    {
        /// <summary>
        /// Velocity in world units per second; x and y are horizontal, z is vertical with positive
        /// values moving down.
        /// </summary>
        public Vector3 AvatarVelocity => _m_velocity;

        public Hero CachedHeroScript { get; private set; }

        /// <summary>
        /// Each voice clip name is the hero's voiceName followed by a fixed suffix, so these
        /// properties read CachedHeroScript and only work after Awake has set it.
        /// </summary>
        public string SlipLoopCharacterSoundName => CachedHeroScript.voiceName + SlipLoopCharacterSoundSuffix;

        private string DieFallCharacterSoundName => CachedHeroScript.voiceName + DieFallCharacterSoundSuffix;

        private string GaspCharacterSoundName => CachedHeroScript.voiceName + GaspCharacterSoundSuffix;

        private string LandCharacterSoundName => CachedHeroScript.voiceName + LandCharacterSoundSuffix;

        private string DieLavaCharacterSoundName => CachedHeroScript.voiceName + DieLavaCharacterSoundSuffix;

        private string DieZombieCharacterSoundName => CachedHeroScript.voiceName + DieZombieCharacterSoundSuffix;

        private string JumpGruntCharacterSoundName => CachedHeroScript.voiceName + JumpGruntCharacterSoundSuffix;

        [System.Obsolete("This clip is missing - See MasterAudio VD|VE|VK|VR prefixed sound groups, '*Breathing' missing.")]
        private string BreathingLoopCharacterSoundName => CachedHeroScript.voiceName + BreathingLoopCharacterSoundSuffix;

        [Header("Components")]
        public MakerGame makerGame;

        /// <summary>
        /// Maps the distance to the nearest lava or ice block to a loop volume in
        /// SetEnvironmentVolume; both loops share this one curve.
        /// </summary>
        public AnimationCurve environmentalAudioCurve;

        public Transform headTransform;

        public CameraOrbit mazeCam;

        public GameObject lavaDeathParticle;

        /// <summary>
        /// Source of OnTriggerEntered callbacks; AddOrRemoveTriggerEvents must be called with true
        /// before trigger contacts reach this avatar.
        /// </summary>
        public Custom.Tool.ColliderListener m_colliderListener;

        public Renderer teamIndicatorRenderer;

        public Material[] teamMaterials;

        public MeshRenderer flagCarryRenderer;

        public Material[] teamFlagCarryMats;

        [SerializeField]
        private Refactor_MazeJoystick _planetTouchJoyStick;

        [Header("Settings")]
        public float gameKitSpeed = 3f;

        /// <summary>
        /// Distance handed to the orbit camera every frame in Update.
        /// </summary>
        public float camDist = 10f;

        /// <summary>
        /// Written to the camera's y orbit value on Spawn.
        /// </summary>
        public float camHeight = 10f;

        public float buzzTime = 2f;

        public float buzzSpeedMin = 0.25f;

        /// <summary>
        /// Weight kept from the previous smoothed speed each frame; at 0.98, a jump from 0 to a
        /// steady 8 gives 0.16 after one frame and about 4 after roughly 34 frames.
        /// </summary>
        public float speedSmoothingCoeff = 0.98f;

        /// <summary>
        /// Breathing volume rises linearly from 0 at this smoothed speed to 1 at
        /// breathingSoundMaxThreshold; with 0.5 and 1, a speed of 0.75 gives 0.5.
        /// </summary>
        public float breathingSoundSpeedThreshold = 0.5f;

        public float breathingSoundMaxThreshold = 1f;

        /// <summary>
        /// While set, Update returns before any audio, movement or camera work.
        /// </summary>
        public bool isLoading;

        /// <summary>
        /// Freezes the movement step only; camera follow and the gasp check still run.
        /// </summary>
        public bool locked;

        /// <summary>
        /// Remaining maze jumps: 0 blocks jumping, a positive count is spent one per jump, and a
        /// negative value allows jumps without counting down.
        /// </summary>
        public int jumps;

        public int team;

        /// <summary>
        /// Scale of the walk vector: GetWalkVector clamps input length to 1 and multiplies by this,
        /// so at most 4 is added per frame, which settles near 8 units per second on normal ground.
        /// </summary>
        private float _acceleration = 4f;

        /// <summary>
        /// Added once per frame, not scaled by deltaTime, after the vertical speed is halved; v =
        /// 0.5v + 4 converges toward 8, the value the falling and landing checks are built around.
        /// </summary>
        private Vector3 _gravity = new Vector3(0f, 0f, 4f);

        /// <summary>
        /// Vertical speed at jump start; Update scales it by the remaining fraction of _jumpLen, so
        /// it fades linearly from -16 (upward) to 0.
        /// </summary>
        private Vector3 _jump = new Vector3(0f, 0f, -16f);

        /// <summary>
        /// Jump duration in seconds; Jump loads it into _jumpPow.
        /// </summary>
        private float _jumpLen = 0.26666668f;

        /// <summary>
        /// Seconds of jump left; Update counts it down by deltaTime, and a ceiling hit,
        /// ResetVelocity or Spawn set it to zero.
        /// </summary>
        private float _jumpPow;

        /// <summary>
        /// Smoothed horizontal heading used for the avatar's rotation.
        /// </summary>
        private Vector3 _facing = new Vector3(0f, 0f, 0f);

        private Vector3 _m_velocity = Vector3.zero;

        /// <summary>
        /// Moving average of horizontal speed that drives the breathing loop volume.
        /// </summary>
        private float _smoothedSpeed;

        /// <summary>
        /// Keeps the fall scream to one play per fall; cleared by Spawn and by the z 20 restart.
        /// </summary>
        private bool _playedDieFall;

        /// <summary>
        /// True while the slip loop has been started; every path that leaves the ice value or the
        /// floor stops the loop and clears this.
        /// </summary>
        private bool _playedSlip;

        /// <summary>
        /// Click move in progress; set by MoveToPos and cleared once the avatar is within 0.5 of
        /// targetPosition.
        /// </summary>
        private bool _isMoving;

        /// <summary>
        /// Set by both Win and Lose; it stops the movement step, runs the closing camera orbit and
        /// keeps the end marker from winning twice.
        /// </summary>
        private bool _winning;

        /// <summary>
        /// Recomputed on every movement frame by the downward z collision; Jump requires it.
        /// </summary>
        private bool isOnFloor;

        /// <summary>
        /// Set at the start of Die; it stops movement and keeps death triggers from starting
        /// another Die until Spawn clears it.
        /// </summary>
        private bool _dying;

        /// <summary>
        /// Guards ZoomedOnFace and CancelZoomOnFace so the restart and field-of-view reset happen
        /// once per zombie death.
        /// </summary>
        private bool _zoomingOnFace;

        /// <summary>
        /// Time of the latest grounded frame; landing uses the gap to it as air time. Starts at -1.
        /// </summary>
        private float _timeLastOnFloor = -1f;

        private float _timeLastGasp = -1f;

        /// <summary>
        /// Set when lava stops the avatar without killing it; a gasp plays when this is newer than
        /// _timeLastGasp and under 0.5 s old.
        /// </summary>
        private float _timeLastNearDeath = -1f;

        private Animator _anim;

        /// <summary>
        /// Handles from MasterAudio used to set each loop's volume every frame; null if PlaySound
        /// returned no result.
        /// </summary>
        private PlaySoundResult _lavaLoop;

        private PlaySoundResult _iceLoop;

        private PlaySoundResult _breathingSound;

        /// <summary>
        /// Drives the move animator flag; true when speed exceeds 0.02.
        /// </summary>
        private bool _shouldMove;

        /// <summary>
        /// Click destination for non-maze games; Spawn resets it to the current position in
        /// GameKit.
        /// </summary>
        private Vector3 targetPosition;

        /// <summary>
        /// Voxel value last landed on. It is only written on a floor hit, so the rules for value
        /// 253 keep applying in the air after leaving such a block.
        /// </summary>
        private byte standingOn;

        /// <summary>
        /// Fixed MasterAudio sound group names; several call sites below pass the same literals
        /// directly rather than these constants.
        /// </summary>
        private const string FallingLoopSoundName = "Falling";

        private const string LandHeavySoundName = "LandHeavy";

        private const string SmokePuffSoundName = "SmokePuff";

        private const string GameDieSoundName = "GameDie";

        private const string MazeFinishSoundName = "MazeFinish";

        private const string ZombieKillSoundName = "ZombieKill";

        private const string JumpSoundName = "Jump";

        private const string LavaLoopSoundName = "LavaLoop";

        private const string IceLoopSoundName = "IceLoop";

        private const string SlipLoopCharacterSoundSuffix = "Slip";

        private const string DieFallCharacterSoundSuffix = "DieFall";

        private const string GaspCharacterSoundSuffix = "Gasp";

        private const string LandCharacterSoundSuffix = "Land";

        private const string DieLavaCharacterSoundSuffix = "DieLava";

        private const string DieZombieCharacterSoundSuffix = "DieZombie";

        private const string JumpGruntCharacterSoundSuffix = "Jump";

        [System.Obsolete("This clip is missing - See MasterAudio VD|VE|VK|VR prefixed sound groups, '*Breathing' missing.")]
        private const string BreathingLoopCharacterSoundSuffix = "Breathing";

        /// <summary>
        /// Fills references left empty in the inspector, but always replaces mazeCam with the
        /// splash camera's CameraOrbit. Root motion is turned off because Update moves the
        /// transform itself.
        /// </summary>
        private void Awake()
        {
            if (CachedHeroScript == null)
            {
                CachedHeroScript = GetComponent<Hero>();
            }
            if (_anim == null)
            {
                _anim = GetComponent<Animator>();
            }
            if (makerGame == null)
            {
                makerGame = GameMaker.Instance.ActiveGame;
            }
            mazeCam = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
            CachedHeroScript.animationName = "Idle";
            _anim.applyRootMotion = false;
        }

        /// <summary>
        /// Shortens the global shadow distance while the avatar is active; OnDisable writes a fixed
        /// 2250 back rather than the value held before enable.
        /// </summary>
        private void OnEnable()
        {
            QualitySettings.shadowDistance = 30f;
        }

        private void OnDisable()
        {
            QualitySettings.shadowDistance = 2250f;
        }

        private void Update()
        {
            // Loading skips the whole frame, including environment audio and camera follow.
            if (isLoading)
            {
                return;
            }
            Vector3 position = base.transform.position;
            // Environment loop volumes update even when controls are locked, because the lock
            // check comes after this call.
            SetEnvironmentVolume();
            if (makerGame.controlsLocked)
            {
                return;
            }
            // The movement step runs only when not winning, dying, counting down or locked; the
            // camera and gasp code after it runs regardless.
            if (!_winning && !_dying && !makerGame.isCountdownActive && !locked)
            {
                // Vertical speed before gravity and collision, used below to judge how hard a
                // landing was.
                float previousVerticalSpeed = _m_velocity.z;
                Vector3 walk = Vector3.zero;
                // GetWalkVector also polls the space key and may call Jump, so jumping only works
                // while this movement branch runs.
                walk = GetWalkVector();
                // Maze input comes from keys, joystick or virtual axis; other games replace it
                // with a steer toward targetPosition while a click move is active and the state is
                // Playing.
                bool isMaze = makerGame is MazeMaker;
                if (isMaze)
                {
                    MazeMaker mazeMaker = makerGame as MazeMaker;
                    // MovedHero is reported only for a walk length over 0.1.
                    if (walk.magnitude > 0.1f)
                    {
                        mazeMaker.MovedHero();
                    }
                }
                else if (!isMaze && GameMaker.Instance.gameState == GameState.Playing && _isMoving)
                {
                    // Within 0.5 of the target the click move ends, and the walk vector keeps the
                    // value GetWalkVector returned.
                    if (Vector3.Distance(base.transform.position, targetPosition) < 0.5f)
                    {
                        _isMoving = false;
                    }
                    else
                    {
                        walk = (targetPosition - base.transform.position).normalized * gameKitSpeed;
                    }
                }
                // Off the 253 value, horizontal velocity halves each frame before the walk is
                // added, so speed settles at twice the walk length; a full walk of 4 gives 8.
                if (standingOn != 253)
                {
                    if (_playedSlip)
                    {
                        MasterAudio.StopAllOfSound(SlipLoopCharacterSoundName);
                        _playedSlip = false;
                    }
                    _anim.SetBool("onIce", false);
                    _m_velocity.x *= 0.5f;
                    _m_velocity.y *= 0.5f;
                }
                else
                {
                    // The slip loop starts only when grounded on value 253, and only once until
                    // something stops it.
                    if (!_playedSlip && isOnFloor)
                    {
                        MasterAudio.PlaySoundAndForget(SlipLoopCharacterSoundName);
                        _playedSlip = true;
                    }
                    _anim.SetBool("onIce", true);
                    // On value 253 the walk input is cut to a sixteenth and damping is almost nil,
                    // so speed builds slowly and keeps sliding; z is set aside so the cap of 8
                    // applies to horizontal speed only.
                    walk /= 16f;
                    _m_velocity.x *= 0.999f;
                    _m_velocity.y *= 0.999f;
                    float verticalSpeed = _m_velocity.z;
                    _m_velocity.z = 0f;
                    if (_m_velocity.magnitude > 8f)
                    {
                        _m_velocity = _m_velocity.normalized * 8f;
                    }
                    _m_velocity.z = verticalSpeed;
                }
                // During a jump the vertical speed is overwritten, not accumulated: halfway
                // through, _jumpPow is about 0.133 and z speed is -8.
                if (_jumpPow > 0f)
                {
                    _m_velocity.z = _jump.z * (_jumpPow / _jumpLen);
                    _jumpPow -= Time.deltaTime;
                }
                else
                {
                    // From rest, halving then adding 4 gives 4, 6, 7, 7.5 on successive frames,
                    // approaching 8.
                    _m_velocity.z *= 0.5f;
                    _m_velocity += _gravity;
                }
                _m_velocity += walk;
                // Cleared here and set again only if the downward z check below hits a voxel.
                isOnFloor = false;
                float distance = 0f;
                byte hitVoxel = 0;
                // Axes are resolved one at a time, x then y then z, each from the position already
                // moved along earlier axes, so a block on one axis does not cancel motion on the
                // others.
                for (int i = 0; i < 3; i++)
                {
                    if (_m_velocity[i] != 0f)
                    {
                        float step = _m_velocity[i] * Time.deltaTime;
                        // The box centre sits 0.3 above the transform (negative z is up), and the
                        // box is 0.58 wide on the two axes not being moved.
                        Vector3 origin = base.transform.position + new Vector3(0f, 0f, -0.3f);
                        int direction = (_m_velocity[i] >= 0f) ? 1 : 0;
                        Vector3 min = origin + new Vector3(-0.29f, -0.29f, -0.29f);
                        Vector3 max = origin + new Vector3(0.29f, 0.29f, 0.29f);
                        // Along the moving axis the box spans from the centre to the leading face
                        // plus this frame's step, so ClipCheck sweeps the whole path of the move.
                        min[i] = origin[i] + 0f;
                        max[i] = origin[i] + ((direction == 0) ? (-0.3f + step) : (0.3f + step));
                        hitVoxel = ClipCheck(min, max, i, out distance);
                        if (hitVoxel != 0)
                        {
                            // offset is the leading face distance minus the hit distance;
                            // subtracting it puts the leading face on the hit plane. Moving +x
                            // with a hit at distance 0.2 gives offset 0.1, so the body moves back
                            // 0.1 instead of forward by step.
                            float offset = ((direction == 0) ? (-0.3f - distance) : (0.3f - distance));
                            Vector3 pushedBack = base.transform.position;
                            pushedBack[i] -= offset;
                            base.transform.position = pushedBack;
                            // Only vertical speed is zeroed on contact; horizontal speed survives
                            // a wall hit and is damped by the usual per-frame rules.
                            if (i == 2)
                            {
                                _m_velocity[i] = 0f;
                            }
                            // Voxel value 252 kills when the push-back is under 0.1; otherwise the
                            // contact only stamps a near miss for the gasp.
                            if (hitVoxel == 252)
                            {
                                if (offset < 0.1f)
                                {
                                    makerGame.StartCoroutine(Die("LavaBlock"));
                                }
                                else
                                {
                                    _timeLastNearDeath = Time.time;
                                }
                            }
                            else if (i == 2 && direction == 1)
                            {
                                // A downward z hit means the avatar stands on a block, and its
                                // value is kept for the ice rules next frame.
                                isOnFloor = true;
                                standingOn = hitVoxel;
                            }
                            else if (i == 2 && direction == 0)
                            {
                                // Hitting something while moving up ends the jump early.
                                _jumpPow = 0f;
                            }
                        }
                        else
                        {
                            // No voxel in the swept box, so the full step is taken.
                            Vector3 moved = base.transform.position;
                            moved[i] += step;
                            base.transform.position = moved;
                        }
                    }
                }
                _shouldMove = _m_velocity.magnitude > 0.02f;
                // Compares the old heading with the new velocity direction before _facing changes.
                float facingDot = Vector3.Dot(_facing.normalized, _m_velocity.normalized);
                // The old heading shrinks to 0.096 and the velocity direction is added scaled by
                // deltaTime, so at 60 fps a 90 degree turn moves the heading only about 9.5
                // degrees per frame.
                _facing *= 0.096f;
                _facing += _m_velocity.normalized * Time.deltaTime;
                if (facingDot < -0.9f)
                {
                    // On a near reversal a random unit vector is added, so the side the avatar
                    // turns toward is chosen at random.
                    _facing += Random.onUnitSphere;
                }
                // z is dropped so the avatar only yaws; LookRotation below uses -z as up.
                _facing.z = 0f;
                _facing.Normalize();
                bool walkingInGameKit = !isMaze && GameMaker.Instance.gameState == GameState.Playing && walk.magnitude > 0.1f;
                // The | operator binds tighter than &&, so the length check applies to all three
                // cases: an active click move, GameKit walking above 0.1, or any maze frame.
                if (_facing.magnitude > 0.5f && _isMoving | walkingInGameKit | isMaze)
                {
                    base.transform.localRotation = Quaternion.LookRotation(_facing, new Vector3(0f, 0f, -1f));
                }
                bool wasFalling = _anim.GetBool("falling");
                // Falling needs a downward speed of at least 8 and no collider on layer mask 2048
                // within 1 unit below.
                bool isFalling = _m_velocity.z >= 8f && !Physics.Raycast(base.transform.position, new Vector3(0f, 0f, 2f), 1f, 2048);
                _anim.SetBool("falling", isFalling);
                // The falling loop is started and stopped only when the animator flag changes.
                if (wasFalling != isFalling)
                {
                    if (isFalling)
                    {
                        MasterAudio.PlaySound("Falling");
                    }
                    else
                    {
                        MasterAudio.StopAllOfSound("Falling");
                    }
                }
                if (isOnFloor)
                {
                    float airTime = Time.time - _timeLastOnFloor;
                    // Heavy landing only for landings faster than 4; the volume maps 7.95 to 8
                    // onto 0 to 1, clamped to at least 0.3, so 6 plays at 0.3 and 7.975 plays at
                    // 0.5.
                    if (previousVerticalSpeed > 4f)
                    {
                        float landVolume = Mathf.InverseLerp(7.95f, 8f, previousVerticalSpeed);
                        landVolume = Mathf.Clamp(landVolume, 0.3f, 1f);
                        MasterAudio.PlaySoundAndForget("LandHeavy", landVolume);
                        // Voice plays after more than 0.8 s in the air, scaled over 0 to 2 s and
                        // clamped to 0.5 to 1; 1.5 s gives 0.75.
                        if (airTime > 0.8f)
                        {
                            float voiceVolume = Mathf.InverseLerp(0f, 2f, airTime);
                            voiceVolume = Mathf.Clamp(voiceVolume, 0.5f, 1f);
                            MasterAudio.PlaySoundAndForget(LandCharacterSoundName, voiceVolume);
                        }
                    }
                    // Updated on every grounded frame, so air time counts from the last frame on
                    // the floor.
                    _timeLastOnFloor = Time.time;
                }
                if (!isOnFloor && _playedSlip)
                {
                    MasterAudio.StopAllOfSound(SlipLoopCharacterSoundName);
                    _playedSlip = false;
                }
                _anim.SetBool("move", _shouldMove);
                _anim.SetFloat("velx", 0f);
                _anim.SetFloat("vely", _m_velocity.magnitude);
                // The scream plays once the avatar has dropped below z 2.
                if (!_playedDieFall && base.transform.position.z > 2f)
                {
                    MasterAudio.PlaySoundAndForget(DieFallCharacterSoundName);
                    _playedDieFall = true;
                }
                // At z = 20 below, the fall counts as a death. Only a MazeMaker or GameKit active
                // game is restarted here.
                if (base.transform.position.z > 20f)
                {
                    _m_velocity = Vector3.zero;
                    _anim.SetBool("falling", false);
                    _anim.SetBool("move", false);
                    _anim.SetFloat("velx", 0f);
                    _anim.SetFloat("vely", 0f);
                    MasterAudio.StopAllOfSound("Falling");
                    _playedDieFall = false;
                    if (GameMaker.Instance.ActiveGame is GameKit)
                    {
                        (GameMaker.Instance.ActiveGame as GameKit).RestartGame();
                    }
                    else
                    {
                        (GameMaker.Instance.ActiveGame as MazeMaker)?.RestartMaze();
                    }
                }
                // Exponential moving average of horizontal speed only.
                _smoothedSpeed = _smoothedSpeed * speedSmoothingCoeff + (1f - speedSmoothingCoeff) * new Vector2(_m_velocity.x, _m_velocity.y).magnitude;
                if (_smoothedSpeed > breathingSoundSpeedThreshold)
                {
                    float breathingVolume = ((_smoothedSpeed > breathingSoundMaxThreshold) ? 1f : ((_smoothedSpeed - breathingSoundSpeedThreshold) / (breathingSoundMaxThreshold - breathingSoundSpeedThreshold)));
                    // The loop is started once; later frames only change its group volume.
                    if (_breathingSound == null)
                    {
                        _breathingSound = MasterAudio.PlaySound(BreathingLoopCharacterSoundName, breathingVolume);
                    }
                    else
                    {
                        MasterAudio.SetGroupVolume(BreathingLoopCharacterSoundName, breathingVolume);
                    }
                }
            }
            // Camera follow runs even while the movement step is frozen, unless the active game
            // sets cameraLocked.
            if (GameMaker.Instance == null || !GameMaker.Instance.ActiveGame || !GameMaker.Instance.ActiveGame.cameraLocked)
            {
                if (mazeCam != null)
                {
                    mazeCam.SetTargetPosition(base.transform.position, camDist);
                    if (_winning)
                    {
                        // After Win or Lose the camera closes in 5% per frame until under 4,
                        // orbits at 60 degrees per second and eases y one sixty-fourth of the way
                        // toward 50 each frame.
                        if (mazeCam.distance >= 4f)
                        {
                            mazeCam.distance *= 0.95f;
                        }
                        mazeCam.x += 60f * Time.deltaTime;
                        mazeCam.y = (mazeCam.y * 63f + 50f) / 64f;
                        mazeCam.UpdateExternalValues();
                    }
                }
            }
            // One gasp per near miss: the stamp must be newer than the last gasp and under 0.5 s
            // old.
            if (_timeLastGasp < _timeLastNearDeath && _timeLastNearDeath > Time.time - 0.5f)
            {
                _timeLastGasp = Time.time;
                MasterAudio.PlaySoundAndForget(GaspCharacterSoundName);
            }
        }

        /// <summary>
        /// Keeps the lava and ice ambient loops running and sets each loop's volume from
        /// environmentalAudioCurve at the distance to the nearest block of that kind; a distance of
        /// -1 mutes the loop. A loop that has stopped is restarted and its new handle stored.
        /// </summary>
        private void SetEnvironmentVolume()
        {
            float distanceToClosestLavaBlock = GameMaker.Instance.ActiveGame.GetDistanceToClosestLavaBlock();
            float volume = ((distanceToClosestLavaBlock == -1f) ? 0f : environmentalAudioCurve.Evaluate(distanceToClosestLavaBlock));
            if (!MasterAudio.IsSoundGroupPlaying("LavaLoop"))
            {
                _lavaLoop = MasterAudio.PlaySound("LavaLoop");
            }
            if (_lavaLoop != null)
            {
                _lavaLoop.ActingVariation.AdjustVolume(volume);
            }
            distanceToClosestLavaBlock = GameMaker.Instance.ActiveGame.GetDistanceToClosestIceBlock();
            volume = ((distanceToClosestLavaBlock == -1f) ? 0f : environmentalAudioCurve.Evaluate(distanceToClosestLavaBlock));
            if (!MasterAudio.IsSoundGroupPlaying("IceLoop"))
            {
                _iceLoop = MasterAudio.PlaySound("IceLoop");
            }
            if (_iceLoop != null)
            {
                _iceLoop.ActingVariation.AdjustVolume(volume);
            }
        }

        /// <summary>
        /// Sweeps a box from a to b along mov_axis through the world voxel volume and returns the
        /// first non-zero voxel data value found, with distance set to how far along mov_axis from
        /// a it lies (signed, 0 for a hit at the start). A clear sweep returns 0 with distance 0.
        /// On the other two axes a and b only give the cross-section, in either order.
        /// </summary>
        private byte ClipCheck(Vector3 a, Vector3 b, int mov_axis, out float distance)
        {
            // World to array coordinates: x and y are shifted by half the volume size, and z is
            // offset by ZSize. With XSize 32, world x -0.29 becomes 15.71, which is cell 15.
            Vector3 volumeSize = new Vector3(Singleton<World>.Instance.modifyTerrain.voxelObject.XSize, Singleton<World>.Instance.modifyTerrain.voxelObject.YSize, 0f);
            a += volumeSize / 2f;
            b += volumeSize / 2f;
            a.z = (float)Singleton<World>.Instance.modifyTerrain.voxelObject.ZSize + a.z;
            b.z = (float)Singleton<World>.Instance.modifyTerrain.voxelObject.ZSize + b.z;
            // The cross-section axes are the two other than mov_axis: 0 gives 1 and 2, 1 gives 0
            // and 2, 2 gives 0 and 1.
            int firstAxis = (mov_axis != 0) ? 0 : 1;
            int secondAxis = ((mov_axis == 1 || firstAxis == 1) ? 2 : 1);
            Volume voxelObject = Singleton<World>.Instance.modifyTerrain.voxelObject;
            float probe = a[mov_axis];
            Vector3 result = a;
            // Integer cell ranges covered by the box on those axes, ordered low to high.
            int firstMin = Mathf.FloorToInt(a[firstAxis]);
            int firstMax = Mathf.FloorToInt(b[firstAxis]);
            if (firstMin > firstMax)
            {
                int swap = firstMin;
                firstMin = firstMax;
                firstMax = swap;
            }
            int secondMin = Mathf.FloorToInt(a[secondAxis]);
            int secondMax = Mathf.FloorToInt(b[secondAxis]);
            if (secondMin > secondMax)
            {
                int swap = secondMin;
                secondMin = secondMax;
                secondMax = swap;
            }
            // The first pass samples at the exact start; later passes sit on a cell boundary and
            // shift half a cell in the travel direction to sample inside the next cell.
            bool firstStep = true;
            while (true)
            {
                for (int i = firstMin; i <= firstMax; i++)
                {
                    for (int j = secondMin; j <= secondMax; j++)
                    {
                        result[mov_axis] = probe;
                        // Each sample is at the centre of a cross-section cell.
                        result[firstAxis] = (float)i + 0.5f;
                        result[secondAxis] = (float)j + 0.5f;
                        if (!firstStep && a[mov_axis] > b[mov_axis])
                        {
                            result[mov_axis] -= 0.5f;
                        }
                        if (!firstStep && a[mov_axis] < b[mov_axis])
                        {
                            result[mov_axis] += 0.5f;
                        }
                        // Negative array coordinates lie outside the volume and are skipped.
                        if (result.x < 0f || result.y < 0f || result.z < 0f)
                        {
                            continue;
                        }
                        Voxel? voxel = voxelObject.GetVoxelAtArrayPosition(new PicaVoxelPoint(result), true);
                        if (voxel.HasValue && voxel.Value.data != 0)
                        {
                            // Measured from the unshifted probe, which is the boundary where the
                            // hit cell begins, or the start on the first pass.
                            distance = probe - a[mov_axis];
                            return voxel.Value.data;
                        }
                    }
                }
                // The probe moves to the next integer boundary in the travel direction: 3.4
                // becomes 4 going forward and 3 going backward. Equal start and end stop after one
                // pass.
                if (a[mov_axis] < b[mov_axis])
                {
                    probe = Mathf.Floor(probe) + 1f;
                }
                else
                {
                    if (!(a[mov_axis] > b[mov_axis]))
                    {
                        break;
                    }
                    probe = Mathf.Ceil(probe) - 1f;
                }
                firstStep = false;
                // The sweep ends once the probe passes the end of the box.
                if (a[mov_axis] < b[mov_axis])
                {
                    if (probe <= b[mov_axis])
                    {
                        continue;
                    }
                }
                if (!(a[mov_axis] > b[mov_axis]) || !(probe >= b[mov_axis]))
                {
                    break;
                }
            }
            distance = 0f;
            return 0;
        }

        /// <summary>
        /// Builds this frame's walk increment in the ground plane: the stronger of keyboard and
        /// touch input, replaced by any non-zero virtual axis, turned relative to the camera,
        /// clamped to length 1 and scaled by _acceleration. It also calls Jump on a space key
        /// press.
        /// </summary>
        private Vector3 GetWalkVector()
        {
            // The vertical axis goes into z so that LookRotation below maps it onto the camera's
            // forward.
            Vector3 keyboardInput = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
            Vector3 joystickInput = new Vector3(_planetTouchJoyStick.RawValue.x, 0f, _planetTouchJoyStick.RawValue.y);
            Vector3 input = ((keyboardInput.sqrMagnitude > joystickInput.sqrMagnitude) ? keyboardInput : joystickInput);
            Vector3 virtualAxisInput = DesktopInputManager.Instance.GetVirtualAxisInput();
            if (virtualAxisInput.sqrMagnitude != 0f)
            {
                input = virtualAxisInput;
            }
            if (mazeCam != null)
            {
                // Adding up keeps the flattened direction non-zero when the camera looks straight
                // down, where forward alone has no horizontal part.
                Vector3 forward = mazeCam.transform.forward + mazeCam.transform.up;
                forward.z = 0f;
                input = Quaternion.LookRotation(forward, new Vector3(0f, 0f, -1f)) * input;
            }
            // Only x and y of the rotated vector are kept; the length is clamped to 1 before
            // scaling, so diagonal keys give 4, not about 5.66.
            float angle = Mathf.Atan2(input.y, input.x);
            float magnitude = Mathf.Sqrt(input.y * input.y + input.x * input.x);
            if (magnitude > 1f)
            {
                magnitude = 1f;
            }
            if (magnitude < -1f)
            {
                magnitude = -1f;
            }
            magnitude *= _acceleration;
            input = new Vector3(magnitude * Mathf.Cos(angle), magnitude * Mathf.Sin(angle), 0f);
            if (DesktopInputManager.Instance.GetKeyDown(KeyCode.Space))
            {
                Jump();
            }
            return input;
        }

        /// <summary>
        /// Lava death hides the avatar and restarts after 1 s if play is still going. Zombie death
        /// turns to the camera and zooms on the face; ZoomedOnFace later restarts the maze or game kit.
        /// </summary>
        private IEnumerator Die(string hitName)
        {
            // _dying is set first so death triggers arriving during the wait start no second Die.
            _dying = true;
            MasterAudio.StopAllOfSound("Falling");
            // Names other than LavaBlock and Zombie only set _dying and stop the falling loop,
            // leaving the avatar frozen until Spawn.
            if (hitName == "LavaBlock")
            {
                Object.Instantiate(lavaDeathParticle, base.transform.position, lavaDeathParticle.transform.rotation);
                // Deactivating this object stops coroutines running on it; callers start Die on
                // makerGame, so the wait and restart still happen.
                base.gameObject.SetActive(false);
                MasterAudio.PlaySoundAndForget(DieLavaCharacterSoundName);
                MasterAudio.PlaySoundAndForget("SmokePuff");
                MasterAudio.PlaySoundAndForget(GameDieSoundName, 1f, null, 0.5f);
                yield return new WaitForSeconds(1f);
                // The restart is skipped if play ended during the one-second wait.
                if (GameMaker.Instance.gameState == GameState.Playing)
                {
                    if (GameMaker.Instance.ActiveGame is GameKit)
                    {
                        (GameMaker.Instance.ActiveGame as GameKit).RestartGame();
                    }
                    else
                    {
                        (GameMaker.Instance.ActiveGame as MazeMaker).RestartMaze();
                    }
                }
            }
            else if (hitName == "Zombie")
            {
                _anim.CrossFade("scared", 0.25f);
                // The camera position is flattened to the avatar's height so the turn stays
                // horizontal.
                Vector3 lookDirection = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                lookDirection.z = base.transform.position.z;
                lookDirection -= base.transform.position;
                base.transform.rotation = Quaternion.LookRotation(lookDirection, Vector3.back);
                MasterAudio.PlaySoundAndForget(DieZombieCharacterSoundName);
                MasterAudio.PlaySoundAndForget("ZombieKill");
                yield return new WaitForSeconds(0.25f);
                // The zoom to the head starts after a quarter second of the scared animation; it
                // names ZoomedOnFace and passes this object.
                CameraFader.Instance.ZoomCamera(ReferenceManagerSplash.Instance.editorShapesCamera, headTransform, 1f, ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView, 10f, "ZoomedOnFace", base.gameObject);
                _zoomingOnFace = true;
                MasterAudio.PlaySoundAndForget(GameDieSoundName, 1f, null, 0.5f);
            }
        }

        /// <summary>
        /// Stops motion and any jump in progress without touching the animator or sounds.
        /// </summary>
        public void ResetVelocity()
        {
            _m_velocity = Vector3.zero;
            _jumpPow = 0f;
        }

        /// <summary>
        /// Starts a click move toward worldPos and shows the click marker; Update steers toward it
        /// only outside the maze while the game state is Playing.
        /// </summary>
        public void MoveToPos(Vector3 worldPos)
        {
            targetPosition = worldPos;
            GameMaker.Instance.clickMarker.transform.position = worldPos;
            GameMaker.Instance.clickMarker.SetActive(true);
            GameMaker.Instance.clickAnim.Play("click", -1, 0f);
            _isMoving = true;
        }

        /// <summary>
        /// Makes the click target the current spot, so an active click move ends on the next frame.
        /// </summary>
        public void SetTargetPosToMine()
        {
            targetPosition = base.transform.position;
        }

        public void ResetAnim()
        {
            _anim.SetBool("move", false);
            _anim.CrossFade("Idle", 0.25f);
        }

        /// <summary>
        /// Only starts a jump from the floor. In the maze it also needs a non-zero jump count,
        /// plays sounds, hides the jump prompt, spends a counted jump and records a ghost frame;
        /// elsewhere it only plays the animation and sets _jumpPow.
        /// </summary>
        public void Jump()
        {
            if (makerGame is MazeMaker)
            {
                MazeMaker mazeMaker = makerGame as MazeMaker;
                if (jumps == 0)
                {
                    return;
                }
                if (isOnFloor)
                {
                    _anim.Play("jump");
                    MasterAudio.PlaySoundAndForget("Jump");
                    MasterAudio.PlaySoundAndForget(JumpGruntCharacterSoundName);
                    _jumpPow = _jumpLen;
                    mazeMaker.jumpSpacePrompt.SetActive(false);
                    mazeMaker.usedJumpThisMaze = true;
                    if (jumps > 0)
                    {
                        jumps--;
                        mazeMaker.UpdateJumps();
                    }
                    mazeMaker.SaveGhostFrame(jump: true);
                }
            }
            else if (isOnFloor)
            {
                _anim.Play("jump");
                _jumpPow = _jumpLen;
            }
        }

        /// <summary>
        /// Clears death, win and motion state for a fresh run and resets animator flags. In the
        /// maze the jump count goes to 0, and in GameKit the click target is pinned to the current
        /// position; camDirection becomes the camera's x orbit value and camHeight its y.
        /// </summary>
        public void Spawn(float camDirection = 0f)
        {
            _winning = false;
            _dying = false;
            _playedDieFall = false;
            _anim.SetBool("in3d", true);
            if (makerGame is MazeMaker)
            {
                MazeMaker mazeMaker = makerGame as MazeMaker;
                jumps = 0;
                mazeMaker.UpdateJumps();
            }
            else if (makerGame is GameKit)
            {
                SetTargetPosToMine();
            }
            mazeCam.x = camDirection;
            mazeCam.y = camHeight;
            _anim.Play("Idle");
            _anim.SetBool("falling", false);
            _anim.SetBool("move", false);
            _anim.SetFloat("velx", 0f);
            _anim.SetFloat("vely", 0f);
            CachedHeroScript.animationName = "Idle";
            _m_velocity = Vector3.zero;
            _jumpPow = 0f;
            _smoothedSpeed = 0f;
        }

        /// <summary>
        /// In the maze, reaching the end stops zombies, marks the maze winnable and reports
        /// completion; in GameKit only the zombies stop.
        /// </summary>
        public void Win()
        {
            _winning = true;
            MasterAudio.StopAllOfSound("Falling");
            MasterAudio.StopAllOfSound(SlipLoopCharacterSoundName);
            MasterAudio.PlaySoundAndForget("MazeFinish");
            _anim.Play("chickenDance");
            if (GameMaker.Instance.ActiveGame is MazeMaker)
            {
                MazeMaker mazeMaker = GameMaker.Instance.ActiveGame as MazeMaker;
                mazeMaker.StopZombies();
                mazeMaker.SetWinnable(newState: true);
                mazeMaker.ReachedMazeEnd();
                return;
            }
            if (GameMaker.Instance.ActiveGame is GameKit)
            {
                (GameMaker.Instance.ActiveGame as GameKit).StopZombies();
            }
        }

        /// <summary>
        /// Lose reuses _winning, so it also freezes the movement step and starts the closing camera
        /// orbit in Update, without the win sound or dance.
        /// </summary>
        public void Lose()
        {
            _winning = true;
            if (GameMaker.Instance.ActiveGame is MazeMaker)
            {
                (GameMaker.Instance.ActiveGame as MazeMaker).StopZombies();
            }
            else if (GameMaker.Instance.ActiveGame is GameKit)
            {
                (GameMaker.Instance.ActiveGame as GameKit).StopZombies();
            }
        }

        /// <summary>
        /// Runs on makerGame like other deaths, so it survives the avatar being deactivated; it
        /// does not check _dying.
        /// </summary>
        public void HitByZombie()
        {
            makerGame.StartCoroutine(Die("Zombie"));
        }

        /// <summary>
        /// Restarts the active game and resets the field of view to 60, only once per zoom.
        /// </summary>
        public void ZoomedOnFace()
        {
            if (_zoomingOnFace)
            {
                if (GameMaker.Instance.ActiveGame is GameKit)
                {
                    (GameMaker.Instance.ActiveGame as GameKit).RestartGame();
                }
                else
                {
                    (GameMaker.Instance.ActiveGame as MazeMaker).RestartMaze();
                }
                ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = 60f;
                _zoomingOnFace = false;
            }
        }

        /// <summary>
        /// Halts iTween animations on the fader object and restores the field of view without
        /// restarting the game.
        /// </summary>
        public void CancelZoomOnFace()
        {
            if (_zoomingOnFace)
            {
                iTween.Stop(CameraFader.Instance.gameObject);
                ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = 60f;
                _zoomingOnFace = false;
            }
        }

        public void StopAllSounds()
        {
            MasterAudio.StopAllOfSound(SlipLoopCharacterSoundName);
            MasterAudio.StopAllOfSound("Falling");
            MasterAudio.StopAllOfSound("LavaLoop");
            MasterAudio.StopAllOfSound("IceLoop");
        }

        /// <summary>
        /// Always unsubscribes first, so calling with true twice still leaves a single
        /// subscription.
        /// </summary>
        public void AddOrRemoveTriggerEvents(bool to)
        {
            if (m_colliderListener != null)
            {
                m_colliderListener.OnTriggerEntered -= OnTriggerEnteredListener;
                if (to)
                {
                    m_colliderListener.OnTriggerEntered += OnTriggerEnteredListener;
                }
            }
        }

        /// <summary>
        /// Handles each entered trigger: the first Script found on the trigger or its ancestors
        /// gets an OnTouch event, and then the trigger's own components decide effects, winning,
        /// death, pickup and game-trigger forwarding.
        /// </summary>
        private void OnTriggerEnteredListener(Collider enteredTrigger)
        {
            Script script = null;
            Transform current = enteredTrigger.transform;
            // Walks up from the trigger to the nearest object with a Script, fires OnTouch and
            // stops; an object whose name contains Button is also reported complete to the active
            // GameKit.
            while (current != null)
            {
                script = current.GetComponent<Script>();
                if (!(script != null))
                {
                    current = current.parent;
                    continue;
                }
                script.TriggerEvent(Script.OnTouch);
                if (!(current != null) || !current.name.Contains("Button"))
                {
                    break;
                }
                (GameMaker.Instance.ActiveGame as GameKit).ItemIsComplete(current.gameObject);
                break;
            }
            if (enteredTrigger != null)
            {
                EffectOnCollision effect = enteredTrigger.gameObject.GetComponent<EffectOnCollision>();
                if (effect != null)
                {
                    effect.Play();
                }
                // These three checks are exclusive: the maze end marker wins unless already
                // winning, a Death tag starts Die named after the trigger (LavaBlock or Zombie
                // select the death style), and otherwise an ItemPickup is picked up.
                if (GameMaker.Instance.ActiveGame is MazeMaker && !_winning && enteredTrigger.name == "EndMarker(Clone)")
                {
                    ParticleSystem particles = enteredTrigger.GetComponentInChildren<ParticleSystem>();
                    if (particles != null)
                    {
                        particles.Play();
                    }
                    Win();
                }
                else if (!_dying && enteredTrigger.CompareTag("Death"))
                {
                    makerGame.StartCoroutine(Die(enteredTrigger.name));
                }
                else if (enteredTrigger.GetComponent<ItemPickup>() != null)
                {
                    enteredTrigger.GetComponent<ItemPickup>().Pickup();
                }
                // GameTrigger is forwarded whichever branch above was taken.
                GameTrigger gameTrigger = enteredTrigger.gameObject.GetComponent<GameTrigger>();
                if (gameTrigger != null)
                {
                    gameTrigger.ForceTriggerEnter(base.gameObject);
                }
            }
        }
    }
}
