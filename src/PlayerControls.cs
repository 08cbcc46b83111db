/*
 * Drives a networked player character: the local client reads input, moves and rotates the body,
 * runs cooldown-gated abilities, and asks the server to spawn or remove class gear and body
 * models. FixedUpdate is the main loop, calling ClassUpdate, GetInput, Move and Jump in that order
 * and then the five ability checks, and it finally writes the local-space velocity to the
 * Rigidbody. Update only catches button presses in frames that have no fixed step. Each spawn
 * follows one pattern: a client method clears old children, a Command spawns and parents the
 * object on the server, and a ClientRpc reapplies the parent and local pose on every client.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class PlayerControls : NetworkBehaviour
{
    /// <summary>
    /// Tuning values for walking, turning and jumping, plus curVel, which is runtime state rather
    /// than a setting.
    /// </summary>
    [System.Serializable]
    public class MoveSettings
    {
        public float moveVel = 8;
        /// <summary>
        /// Forward speed remembered from the last grounded step; Jump copies it into velocity.z
        /// while airborne so forward momentum carries through a jump.
        /// </summary>
        public float curVel;
        public float rotateVel = 150;
        public float jumpVel = 25;
        /// <summary>
        /// Length of the downward ray in Grounded, measured from the transform pivot, so it has to
        /// match how far the pivot sits above the feet.
        /// </summary>
        public float distToGrounded = 1.1f;
        /// <summary>
        /// Only colliders on these layers count as ground.
        /// </summary>
        public LayerMask ground;
    }

    /// <summary>
    /// Axis and button names are looked up in the Unity Input Manager, so each string must match an
    /// entry defined there; the mouse entries are button indices.
    /// </summary>
    [System.Serializable]
    public class KeyboardInputSettings
    {
        public string AD_AXIS = "LeftHorizontal";
        public string WS_AXIS = "LeftVertical";
        public string MOUSEHORIZONTAL_AXIS = "RightHorizontal";
        public string MOUSEVERTICAL_AXIS = "RightVertical";
        public string ESCKEY = "Cancel";
        public string ENTERKEY = "Submit";
        public int LEFTMOUSE = 0;
        public int RIGHTMOUSE = 1;
        public string SCROLLMOUSE = "MouseScroll";
        public string SPACEKEY = "Space";
        public string ZX_AXIS = "ZXAxis";
        public string ONEBUTTON = "OneKey";
        public string TWOBUTTON = "TwoKey";
        public string THREEBUTTON = "ThreeKey";
        public string FOURBUTTON = "FourKey";
        public string FIVEBUTTON = "FiveKey";

        /// <summary>
        /// Used as a dead zone on axis magnitude, not as a time: axis values of 0.1 or less are
        /// treated as no input.
        /// </summary>
        public float inputDelay = 0.1f;
    }

    [System.Serializable]
    public class PhysSetting
    {
        /// <summary>
        /// Subtracted from velocity.y once per fixed step while airborne, so it acts as gravity in
        /// units per second per step.
        /// </summary>
        public float downAceel = 0.75f;
    }

    /// <summary>
    /// Class icons in the scene UI; fishObjects fills these at start and ClassChoice shows exactly
    /// one of them.
    /// </summary>
    [System.Serializable]
    public class UIElements
    {
        public Image juggernautImgUI;
        public Image berserkerImgUI;
        public Image marksmanImgUI;
        public Image pyromancerImgUI;
        public Image whiteMageImgUI;
    }

    [System.Serializable]
    public class WeaponPrefabs
    {
        public GameObject swordPrefab;
        public GameObject shieldPrefab;
        public GameObject bowPrefab;
        public GameObject fireStaffPrefab;
        public GameObject lifeStaffPrefab;
    }

    /// <summary>
    /// Anchor points on the body where gear is attached and attacks are spawned.
    /// </summary>
    [System.Serializable]
    public class BodyLocations
    {
        public Transform bulletSpawn;
        public Transform rightHand;
        public Transform leftHand;
        public Transform melee;
    }

    [System.Serializable]
    public class AttackPrefabs
    {
        public GameObject juggernautAuto;
        public GameObject berserkerAuto;
        public GameObject marksmanAuto;
        public GameObject pyromancerAuto;
        public GameObject whiteMageAuto;
        public GameObject whiteMageOne;
    }

    [System.Serializable]
    public class ClassModels
    {
        public GameObject defaultModel;
        public GameObject whiteMage;
    }

    public KeyboardInputSettings keyboardInputSetting = new KeyboardInputSettings();

    public MoveSettings moveSetting = new MoveSettings();
    public PhysSetting physSetting = new PhysSetting();
    public UIElements uiElement = new UIElements();
    public WeaponPrefabs weaponPrefab = new WeaponPrefabs();
    public BodyLocations bodyLocation = new BodyLocations();
    public AttackPrefabs attackPrefab = new AttackPrefabs();
    public ClassModels classModel = new ClassModels();

    /// <summary>
    /// Gives the spawn position and rotation of class models.
    /// </summary>
    public Transform me;
    public string pname = "player";

    /// <summary>
    /// Velocity in the player's local space; Move, Jump and fly mode write its parts, and
    /// FixedUpdate converts it to world space.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Yaw accumulated from horizontal look input; Start seeds it from the current rotation so the
    /// first Move does not snap the body.
    /// </summary>
    private Quaternion targetRotation;
    private Rigidbody rBody;

    /// <summary>
    /// Press flags are latched with |= and cleared only at the end of FixedUpdate, so a press seen
    /// in any frame survives until the next fixed step uses it.
    /// </summary>
    private bool leftMouseInput;
    private bool rightMouseInput;
    private bool spaceInput;

    private bool oneInput;
    private bool twoInput;
    private bool threeInput;
    private bool fourInput;
    private bool fiveInput;
    /// <summary>
    /// Set by FixedUpdate after it reads input, so the Update in the same frame skips a second
    /// read; Update then clears it.
    /// </summary>
    private bool inputUsed;

    /// <summary>
    /// Axis values are overwritten, not latched; the latest read wins.
    /// </summary>
    float leftHorizontalInput;
    float leftVerticalInput;
    float rightHorizontalInput;
    float rightVerticalInput;
    float zxInput;

    public GameObject fisher;

    /// <summary>
    /// Static, so these flags are shared by every PlayerControls instance in the process.
    /// devToolFly switches Jump to free vertical flight; escMenu blocks walking and abilities.
    /// </summary>
    public static bool devToolFly = false;
    public static bool escMenu = false;

    /// <summary>
    /// Cooldowns in seconds; each ability sets its own timer to 1.3 when it fires and counts it
    /// down to zero.
    /// </summary>
    public float abilityAutoTimer;
    public float abilityOneTimer;
    public float abilityTwoTimer;
    public float abilityThreeTimer;
    public float abilityFourTimer;
    public float abilityFiveTimer;

    public Text playerName;

    /// <summary>
    /// Static requested class, shared by all instances; ClassUpdate compares it with playerClass
    /// each fixed step and rebuilds gear and model when they differ.
    /// </summary>
    public static string newPlayerClass = "Juggernaut";
    public string playerClass;

    /// <summary>
    /// Read-only view of the accumulated yaw that Move applies to the transform.
    /// </summary>
    public Quaternion TargetRotation
    {
        get { return targetRotation; }
    }

    /// <summary>
    /// Casts one ray straight down from the pivot; true only if it hits a collider on the ground
    /// layers within distToGrounded.
    /// </summary>
    bool Grounded()
    {
        return Physics.Raycast(transform.position, Vector3.down, moveSetting.distToGrounded, moveSetting.ground);
    }

    void Start()
    {
        //says only be controlled on local client and not server
        if(isLocalPlayer)
        {
            // Only the local player's transform becomes the camera target and gets UI, rotation
            // and Rigidbody setup; remote copies skip all of this.
            CameraController.target = transform;
            fishObjects();
            targetRotation = transform.rotation;
            if (GetComponent<Rigidbody>())
            {
                // rBody stays null on a local player without a Rigidbody, and FixedUpdate writes
                // rBody.velocity every step.
                rBody = GetComponent<Rigidbody>();
            }
            else
            {
                Debug.LogError("The Character needs a rigidbody.");
            }
        }

        // Runs on every copy of the player, local or remote, so each shows the name label.
        playerName.text = pname;

    }

    /// <summary>
    /// Remote copies return at once; their motion and spawned objects come from the network, not
    /// from this loop.
    /// </summary>
    void FixedUpdate()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        // Class changes are applied before input is read, so gear is rebuilt before any ability in
        // this step uses the new class.
        ClassUpdate();
        GetInput();
        // Move must run before Jump: Jump overrides velocity.z with curVel while airborne after
        // Move has zeroed it.
        Move();
        Jump();
        // The escape menu stops new ability activations and also stops the countdown of the
        // cooldowns, because the ability methods hold the timer code.
        if (!escMenu)
        {
            AbilityAuto();
            AbilityOne();
            AbilityTwo();
            AbilityThree();
            AbilityFour();
            AbilityFive();
        }

        // Rigidbody velocity is overwritten every step, so vertical speed comes from the
        // hand-integrated velocity.y and is not accumulated by the Rigidbody.
        rBody.velocity = transform.TransformDirection(velocity);
        // Clears the press flags once this step has consumed them, so a single press fires at most
        // one action in this step.
        leftMouseInput = rightMouseInput = spaceInput = oneInput = twoInput = threeInput = fourInput = fiveInput = false;
        inputUsed = true;
    }

    /// <summary>
    /// Also called by FixedUpdate each step. Axes are sampled fresh each call, while button presses
    /// are ORed into the latched flags so a press caught in Update is not lost.
    /// </summary>
    void GetInput()
    {
        leftHorizontalInput = Input.GetAxis(keyboardInputSetting.AD_AXIS);
        leftVerticalInput = Input.GetAxis(keyboardInputSetting.WS_AXIS);
        rightHorizontalInput = Input.GetAxis(keyboardInputSetting.MOUSEHORIZONTAL_AXIS);
        rightVerticalInput = Input.GetAxis(keyboardInputSetting.MOUSEVERTICAL_AXIS);
        leftMouseInput |= Input.GetMouseButtonDown(keyboardInputSetting.LEFTMOUSE);
        rightMouseInput |= Input.GetMouseButtonDown(keyboardInputSetting.RIGHTMOUSE);
        spaceInput |= Input.GetButtonDown(keyboardInputSetting.SPACEKEY);
        zxInput = Input.GetAxis(keyboardInputSetting.ZX_AXIS);

        oneInput |= Input.GetButtonDown(keyboardInputSetting.ONEBUTTON);
        twoInput |= Input.GetButtonDown(keyboardInputSetting.TWOBUTTON);
        threeInput |= Input.GetButtonDown(keyboardInputSetting.THREEBUTTON);
        fourInput |= Input.GetButtonDown(keyboardInputSetting.FOURBUTTON);
        fiveInput |= Input.GetButtonDown(keyboardInputSetting.FIVEBUTTON);
    }

    //a frame with no fixed update keeps its presses for the next one
    void Update()
    {
        // Unity runs FixedUpdate before Update in the same frame, so inputUsed is true only in
        // frames that already had a fixed step and have read input there.
        if(isLocalPlayer && !inputUsed)
        {
            GetInput();
        }
        inputUsed = false;
    }

    /// <summary>
    /// Builds the x and z parts of the local velocity from movement input and turns the body by
    /// look input; walking only counts on the ground unless fly mode is on.
    /// </summary>
    void Move()
    {
        if (!escMenu)
        {
            // Forward input above the dead zone takes effect only when grounded or flying.
            // Example: input 0.5 with moveVel 8 gives velocity.z = 4 and curVel = 4.
            if ( (Mathf.Abs(leftVerticalInput) > keyboardInputSetting.inputDelay && Grounded()) || (Mathf.Abs(leftVerticalInput) > keyboardInputSetting.inputDelay && devToolFly))
            {
                velocity.z = moveSetting.moveVel * leftVerticalInput;
                moveSetting.curVel = moveSetting.moveVel * leftVerticalInput;
            }
            else
            {
                // curVel is reset only on the ground, so walking off a ledge or jumping keeps the
                // last forward speed for Jump to reuse.
                if (Grounded())
                {
                    moveSetting.curVel = 0;
                }
                // Airborne, z is zeroed here but Jump puts curVel back in the same step.
                velocity.z = 0;
            }

            // Strafing has no stored speed like curVel, so sideways speed drops to zero as soon as
            // the player leaves the ground.
            if ((Mathf.Abs(leftHorizontalInput) > keyboardInputSetting.inputDelay && Grounded())|| (Mathf.Abs(leftHorizontalInput) > keyboardInputSetting.inputDelay && devToolFly))
            {
                velocity.x = moveSetting.moveVel * leftHorizontalInput;
            }
            else
            {
                velocity.x = 0;
            }

            if (Mathf.Abs(rightHorizontalInput) > keyboardInputSetting.inputDelay)
            {
                // Turn rate scales with input and step time. Example: rotateVel 150, full input
                // and a 0.02 s step give 3 degrees of yaw per step.
                targetRotation *= Quaternion.AngleAxis(moveSetting.rotateVel * rightHorizontalInput * Time.deltaTime, Vector3.up);
            }

            // Rotation is written straight to the transform each step, which snaps it to the
            // accumulated yaw rather than easing toward it.
            transform.rotation = TargetRotation;
        }
        else
        {
            // With the menu open, horizontal motion stops; Jump still handles vertical motion.
            velocity.x = 0;
            velocity.z = 0;
        }
    }

    /// <summary>
    /// Sets velocity.y by hand: jump impulse, zero on the ground, or a downAceel decrement in the
    /// air. In fly mode y follows the ZX axis instead.
    /// </summary>
    void Jump()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (!devToolFly)
        { 
            if (!escMenu)
            {
                // Jumping needs both a latched space press and ground contact. Example: jumpVel 25
                // minus 0.75 per step turns downward after about 34 steps.
                if (spaceInput && Grounded())
                {
                    velocity.y = moveSetting.jumpVel;
                    // Keeps walking speed at take-off; on the ground this equals the value Move
                    // just set.
                    velocity.z = moveSetting.curVel;
                }
                else if (!spaceInput && Grounded())
                {
                    velocity.y = 0;
                }
                else
                {
                    // Airborne: y decreases by downAceel each step, and forward speed is held at
                    // curVel so the arc keeps its momentum.
                    velocity.y -= physSetting.downAceel;
                    velocity.z = moveSetting.curVel;
                }
            }
            else
            {
                // With the menu open a jump can't start: space on the ground falls to the else
                // branch, which applies the air decrement.
                if (!spaceInput && Grounded())
                {
                    velocity.y = 0;
                }
                else
                {
                    velocity.y -= physSetting.downAceel;
                    velocity.z = moveSetting.curVel;
                }
            }
        }
        else
        {
            // Fly mode: vertical speed follows the ZX axis at moveVel, e.g. full input gives 8 up
            // or down, and is zero inside the dead zone.
            if (Mathf.Abs(zxInput) > keyboardInputSetting.inputDelay)
            {
                velocity.y = moveSetting.moveVel * zxInput;
            }
            else
            {
                velocity.y = 0;
            }
        }
    }

    /// <summary>
    /// Rebuilds the class only when the shared request differs from the applied class, so
    /// ClassChoice and ModelClass run once per change rather than every step.
    /// </summary>
    void ClassUpdate()
    {
        if(newPlayerClass != playerClass)
        {
            // playerClass is assigned first because ClassChoice and ModelClass both branch on it.
            playerClass = newPlayerClass;
            ClassChoice();
            ModelClass();
        }
    }

    /// <summary>
    /// Fires the auto attack on left click when its cooldown is zero, then counts the cooldown down
    /// by the step time and clamps it at zero.
    /// </summary>
    [Client]
    void AbilityAuto()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        // The class is sent as an argument because the server copy of this object does not run
        // ClassUpdate unless it is also the local player.
        if (leftMouseInput && abilityAutoTimer <= 0)
        {
           CmdAbilityAuto(playerClass);
            // Example: the timer is set to 1.3 and loses 0.02 in the same call, 1.28, so with 0.02
            // s steps the next attack is possible about 65 steps later.
            abilityAutoTimer = 1.3f;
        }

        if(abilityAutoTimer > 0)
        {
            abilityAutoTimer = abilityAutoTimer - Time.deltaTime;
        }
        // The clamp keeps the timer from going negative, so the <= 0 check stays a plain ready
        // test.
        if(abilityAutoTimer <= 0)
        {
            abilityAutoTimer = 0;
        }
    }

    /// <summary>
    /// Runs on the server and spawns the attack object for the given class name; a name that
    /// matches no branch spawns nothing.
    /// </summary>
    [Command]
    void CmdAbilityAuto(string playerClass)
    {
        if(playerClass == "Juggernaut")
        {
            // Melee attacks appear at the melee point and are destroyed after 0.5 s;
            // NetworkServer.Spawn makes them appear on every client.
            GameObject autoAttackJG = Instantiate(attackPrefab.juggernautAuto, bodyLocation.melee.position, bodyLocation.melee.rotation) as GameObject;
            NetworkServer.Spawn(autoAttackJG);
            Destroy(autoAttackJG, 0.5f);
        }
        if(playerClass == "Berserker")
        {
            GameObject autoAttackBZ = Instantiate(attackPrefab.berserkerAuto, bodyLocation.melee.position, bodyLocation.melee.rotation) as GameObject;
            NetworkServer.Spawn(autoAttackBZ);
            Destroy(autoAttackBZ, 0.5f);
        }
        if(playerClass == "Marksman")
        {
            GameObject autoAttackMR = Instantiate(attackPrefab.marksmanAuto, bodyLocation.leftHand.position, bodyLocation.leftHand.rotation) as GameObject;
            // Projectiles get forward speed 12 before spawning and live 2 s, so they travel about
            // 24 units unless something else stops them.
            autoAttackMR.GetComponent<Rigidbody>().velocity = autoAttackMR.transform.forward * 12;
            NetworkServer.Spawn(autoAttackMR);
            Destroy(autoAttackMR, 2.0f);
        }
        if(playerClass == "Pyromancer")
        {
            GameObject autoAttackPM = Instantiate(attackPrefab.pyromancerAuto, bodyLocation.leftHand.position, bodyLocation.leftHand.rotation) as GameObject;
            autoAttackPM.GetComponent<Rigidbody>().velocity = autoAttackPM.transform.forward * 12;
            NetworkServer.Spawn(autoAttackPM);
            Destroy(autoAttackPM, 2.0f);
        }
        if(playerClass == "WhiteMage")
        {
            GameObject autoAttackWM = Instantiate(attackPrefab.whiteMageAuto, bodyLocation.melee.position, bodyLocation.melee.rotation) as GameObject;
            NetworkServer.Spawn(autoAttackWM);
            Destroy(autoAttackWM, 0.5f);
        }

    }


    /// <summary>
    /// Same cooldown pattern as AbilityAuto, triggered by the One key.
    /// </summary>
    [Client]
    void AbilityOne()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (oneInput && abilityOneTimer <= 0)
        {
            CmdAbilityOne(playerClass);
            abilityOneTimer = 1.3f;
        }

        if (abilityOneTimer > 0)
        {
            abilityOneTimer = abilityOneTimer - Time.deltaTime;
        }
        if (abilityOneTimer <= 0)
        {
            abilityOneTimer = 0;
        }
    }

    /// <summary>
    /// Server side of ability one; only WhiteMage spawns something.
    /// </summary>
    [Command]
    void CmdAbilityOne(string playerClass)
    {
        if(playerClass == "Juggernaut")
        {

        }
        if(playerClass == "Berserker")
        {

        }
        if(playerClass == "Marksman")
        {

        }
        if(playerClass == "Pyromancer")
        {

        }
        if(playerClass == "WhiteMage")
        {
            // Launched from the left hand at speed 12 and removed after 2 s, like the ranged auto
            // attacks.
            GameObject spell = Instantiate(attackPrefab.whiteMageOne, bodyLocation.leftHand.position, bodyLocation.leftHand.rotation) as GameObject;
            spell.GetComponent<Rigidbody>().velocity = spell.transform.forward * 12;
            NetworkServer.Spawn(spell);
            Destroy(spell, 2.0f);
        }
    }

    /// <summary>
    /// Same cooldown pattern, triggered by the Two key.
    /// </summary>
    [Client]
    void AbilityTwo()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (twoInput && abilityTwoTimer <= 0)
        {
            CmdAbilityTwo(playerClass);
          abilityTwoTimer = 1.3f;

        }

        if (abilityTwoTimer > 0)
        {
            abilityTwoTimer = abilityTwoTimer - Time.deltaTime;
        }
        if (abilityTwoTimer <= 0)
        {
            abilityTwoTimer = 0;
        }
    }

    [Command]
    void CmdAbilityTwo(string playerClass)
    {
        if(playerClass == "Juggernaut")
        {

        }
        if(playerClass == "Berserker")
        {

        }
        if(playerClass == "Marksman")
        {

        }
        if(playerClass == "Pyromancer")
        {

        }
        if(playerClass == "WhiteMage")
        {

        }
    }

    /// <summary>
    /// Same cooldown pattern, triggered by the Three key.
    /// </summary>
    [Client]
    void AbilityThree()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (threeInput && abilityThreeTimer <= 0)
        {
            CmdAbilityThree(playerClass);
          abilityThreeTimer = 1.3f;

        }

        if (abilityThreeTimer > 0)
        {
            abilityThreeTimer = abilityThreeTimer - Time.deltaTime;
        }
        if (abilityThreeTimer <= 0)
        {
            abilityThreeTimer = 0;
        }
    }

    [Command]
    void CmdAbilityThree(string playerClass)
    {
        if(playerClass == "Juggernaut")
        {

        }
        if(playerClass == "Berserker")
        {

        }
        if(playerClass == "Marksman")
        {

        }
        if(playerClass == "Pyromancer")
        {

        }
        if(playerClass == "WhiteMage")
        {

        }
    }

    /// <summary>
    /// Same cooldown pattern, triggered by the Four key.
    /// </summary>
    [Client]
    void AbilityFour()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (fourInput && abilityFourTimer <= 0)
        {
            CmdAbilityFour(playerClass);
          abilityFourTimer = 1.3f;

        }

        if (abilityFourTimer > 0)
        {
            abilityFourTimer = abilityFourTimer - Time.deltaTime;
        }
        if (abilityFourTimer <= 0)
        {
            abilityFourTimer = 0;
        }
    }

    [Command]
    void CmdAbilityFour(string playerClass)
    {
        if(playerClass == "Juggernaut")
        {

        }
        if(playerClass == "Berserker")
        {

        }
        if(playerClass == "Marksman")
        {

        }
        if(playerClass == "Pyromancer")
        {

        }
        if(playerClass == "WhiteMage")
        {

        }
    }

    /// <summary>
    /// Same cooldown pattern, triggered by the Five key.
    /// </summary>
    [Client]
    void AbilityFive()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (fiveInput && abilityFiveTimer <= 0)
        {
            CmdAbilityFive(playerClass);
          abilityFiveTimer = 1.3f;

        }

        if (abilityFiveTimer > 0)
        {
            abilityFiveTimer = abilityFiveTimer - Time.deltaTime;
        }
        if (abilityFiveTimer <= 0)
        {
            abilityFiveTimer = 0;
        }
    }

    [Command]
    void CmdAbilityFive(string playerClass)
    {
        if(playerClass == "Juggernaut")
        {

        }
        if(playerClass == "Berserker")
        {

        }
        if(playerClass == "Marksman")
        {

        }
        if(playerClass == "Pyromancer")
        {

        }
        if(playerClass == "WhiteMage")
        {

        }
    }

    /// <summary>
    /// Chooses the body model for the current class: the WhiteMage model for that class, the
    /// default model for every other name.
    /// </summary>
    void ModelClass()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if (playerClass == "WhiteMage")
        {
            ModelWM();
        }
        else
        {
            ModelDefault();
        }
    }

    /// <summary>
    /// Removes any existing model children first, then asks the server to spawn the WhiteMage model
    /// at the me pose.
    /// </summary>
    [Client]
    void ModelWM()
    {
        if(!isLocalPlayer)
        {
            return;
        }

        UnModelAll();
        CmdModelWM(me.position, me.rotation, gameObject);
    }

    /// <summary>
    /// Commands run on this player's server-side object, so the check rejects any request that
    /// names a different object as the parent.
    /// </summary>
    [Command]
    public void CmdModelWM(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject whiteMage = Instantiate(classModel.whiteMage, p, r) as GameObject;
        // Parenting happens before Spawn so the local pose sent to clients is relative to this
        // player.
        whiteMage.transform.parent = g.transform;
        NetworkServer.Spawn(whiteMage);
        // The RPC sends the model, its parent and its local pose so every client attaches the
        // spawned object to the right player at the same offset.
        RpcSyncModelWM(whiteMage.transform.localPosition, whiteMage.transform.localRotation, whiteMage, whiteMage.transform.parent.gameObject);
    }

    /// <summary>
    /// Runs on every client; it only re-parents and places an object the server has already
    /// spawned.
    /// </summary>
    [ClientRpc]
    public void RpcSyncModelWM(Vector3 localPos, Quaternion localRot, GameObject model, GameObject parent)
    {
        model.transform.parent = parent.transform;
        model.transform.localPosition = localPos;
        model.transform.localRotation = localRot;
    }

    void UnModelWM()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        // Transform.Find with a plain name searches only direct children; Unity names an
        // instantiated prefab with a "(Clone)" suffix, so the prefab name must match.
        Transform WMclone = transform.Find("WhiteMage(Clone)");
        if(WMclone != null)
        {
            CmdUnModelWM(WMclone.gameObject);
        }
    }

    /// <summary>
    /// Destroys the object on the server and all clients only if it is a direct child of this
    /// player.
    /// </summary>
    [Command]
    public void CmdUnModelWM(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// Same flow as ModelWM, using the default model.
    /// </summary>
    [Client]
    void ModelDefault()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        UnModelAll();
        CmdModelDefault(me.position, me.rotation, gameObject);
    }

    [Command]
    public void CmdModelDefault(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject defaultModel = Instantiate(classModel.defaultModel, p, r) as GameObject;
        defaultModel.transform.parent = g.transform;
        NetworkServer.Spawn(defaultModel);
        RpcSyncModelDefault(defaultModel.transform.localPosition, defaultModel.transform.localRotation, defaultModel, defaultModel.transform.parent.gameObject);
    }

    [ClientRpc]
    public void RpcSyncModelDefault(Vector3 localPos, Quaternion localRot, GameObject model, GameObject parent)
    {
        model.transform.parent = parent.transform;
        model.transform.localPosition = localPos;
        model.transform.localRotation = localRot;
    }

    void UnModelDefault()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        Transform defaultclone = transform.Find("Default(Clone)");
        if (defaultclone != null)
        {
            CmdUnModelDefault(defaultclone.gameObject);
        }
    }


    [Command]
    public void CmdUnModelDefault(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// Both removals are requested so switching class leaves no earlier model behind, whichever was
    /// present.
    /// </summary>
    void UnModelAll()
    {
        UnModelWM();
        UnModelDefault();
    }

    /// <summary>
    /// Server-side ownership test: false for null or for anything that is not a direct child of
    /// this player's transform.
    /// </summary>
    private bool IsOwnChild(GameObject child)
    {
        return child != null && child.transform.parent == transform;
    }

    /// <summary>
    /// Clears all class gear, then asks the server to spawn this class's item at the right hand.
    /// </summary>
    [Client]
    void EquipJuggernaut()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        UnEquipAll();
        CmdEquipJuggernaut(bodyLocation.rightHand.position, bodyLocation.rightHand.rotation, gameObject);
    }

    /// <summary>
    /// Server side: checks the parent, spawns the shield as a child, then syncs its local pose to
    /// clients through the RPC.
    /// </summary>
    [Command]
    public void CmdEquipJuggernaut(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject shield = Instantiate(weaponPrefab.shieldPrefab, p, r) as GameObject;
        shield.transform.parent = g.transform;
        NetworkServer.Spawn(shield);
        RpcSyncJuggernautOnce(shield.transform.localPosition, shield.transform.localRotation, shield, shield.transform.parent.gameObject);
    }

    [ClientRpc]
    public void RpcSyncJuggernautOnce(Vector3 localPos, Quaternion localRot, GameObject shield, GameObject parent)
    {
        shield.transform.parent = parent.transform;
        shield.transform.localPosition = localPos;
        shield.transform.localRotation = localRot;
    }

    /// <summary>
    /// Looks up this class's gear by its instance name among direct children and asks the server to
    /// destroy it.
    /// </summary>
    [Client]
    void UnEquipJuggernaut()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        Transform shieldClone = transform.Find("JuggernautSword(Clone)");
        if(shieldClone != null)
        {
            CmdUnEquipJuggernaut(shieldClone.gameObject);
        }
    }

    [Command]
    public void CmdUnEquipJuggernaut(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// Berserker carries two swords, so the same command runs twice, once with the right-hand pose
    /// and once with the left.
    /// </summary>
    [Client]
    void EquipBerserker()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        UnEquipAll();
        CmdEquipBerserker(bodyLocation.rightHand.position, bodyLocation.rightHand.rotation, gameObject);
        CmdEquipBerserker(bodyLocation.leftHand.position, bodyLocation.leftHand.rotation, gameObject);

    }

    /// <summary>
    /// Spawns one sword at the given pose and parents it to this player; called once per hand.
    /// </summary>
    [Command]
    public void CmdEquipBerserker(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject sword = Instantiate(weaponPrefab.swordPrefab, p, r) as GameObject;
        sword.transform.parent = g.transform;
        NetworkServer.Spawn(sword);
        RpcSyncBerserkerOnce(sword.transform.localPosition, sword.transform.localRotation, sword, sword.transform.parent.gameObject);
    }

    [ClientRpc]
    public void RpcSyncBerserkerOnce(Vector3 localPos, Quaternion localRot, GameObject sword, GameObject parent)
    {
        sword.transform.parent = parent.transform;
        sword.transform.localPosition = localPos;
        sword.transform.localRotation = localRot;
    }

    /// <summary>
    /// Removes up to two sword instances: Find returns the first match, and the loop picks another
    /// child with the same name.
    /// </summary>
    [Client]
    void UnEquipBerserker()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        Transform berserkerclone = transform.Find("BerserkerSword(Clone)");
        if (berserkerclone != null)
        {
            CmdUnEquipBerserker(berserkerclone.gameObject);
        }
        Transform berserkerclone2 = null;
        // If more than two swords exist, berserkerclone2 ends as the last matching child, so each
        // call removes at most two.
        foreach (Transform child in transform)
        {
            if (child != berserkerclone && child.gameObject.name == "BerserkerSword(Clone)")
            {
                berserkerclone2 = child;
            }
        }
        if (berserkerclone2 != null)
        {
            CmdUnEquipBerserker(berserkerclone2.gameObject);
        }
    }

    [Command]
    public void CmdUnEquipBerserker(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// The bow is attached at the left hand, unlike the other single items.
    /// </summary>
    [Client]
    void EquipMarksman()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        UnEquipAll();
        CmdEquipMarksman(bodyLocation.leftHand.position, bodyLocation.leftHand.rotation, gameObject);
    }

    /// <summary>
    /// Server side for the bow: same parent check, spawn and RPC sync as the other gear commands.
    /// </summary>
    [Command]
    public void CmdEquipMarksman(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject bow = Instantiate(weaponPrefab.bowPrefab, p, r) as GameObject;
        bow.transform.parent = g.transform;
        NetworkServer.Spawn(bow);
        RpcSyncMarksmanOnce(bow.transform.localPosition, bow.transform.localRotation, bow, bow.transform.parent.gameObject);
    }

    [ClientRpc]
    public void RpcSyncMarksmanOnce(Vector3 localPos, Quaternion localRot, GameObject bow, GameObject parent)
    {
        bow.transform.parent = parent.transform;
        bow.transform.localPosition = localPos;
        bow.transform.localRotation = localRot;
    }

    /// <summary>
    /// Removes the bow found by its instance name, if present.
    /// </summary>
    [Client]
    void UnEquipMarksman()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        Transform bowclone = transform.Find("Bow(Clone)");
        if (bowclone != null)
        {
            CmdUnEquipMarksman(bowclone.gameObject);
        }
    }

    [Command]
    public void CmdUnEquipMarksman(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// Clears gear, then requests the fire staff at the right hand.
    /// </summary>
    [Client]
    void EquipPyromancer()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        UnEquipAll();
        CmdEquipPyromancer(bodyLocation.rightHand.position, bodyLocation.rightHand.rotation, gameObject);
    }

    /// <summary>
    /// Server side for the fire staff, same flow as the other gear commands.
    /// </summary>
    [Command]
    public void CmdEquipPyromancer(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject fire = Instantiate(weaponPrefab.fireStaffPrefab, p, r) as GameObject;
        fire.transform.parent = g.transform;
        NetworkServer.Spawn(fire);
        RpcSyncPyromancerOnce(fire.transform.localPosition, fire.transform.localRotation, fire, fire.transform.parent.gameObject);
    }

    [ClientRpc]
    public void RpcSyncPyromancerOnce(Vector3 localPos, Quaternion localRot, GameObject fire, GameObject parent)
    {
        fire.transform.parent = parent.transform;
        fire.transform.localPosition = localPos;
        fire.transform.localRotation = localRot;
    }

    /// <summary>
    /// Removes the fire staff found by its instance name, if present.
    /// </summary>
    [Client]
    void UnEquipPyromancer()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        Transform pyromancerclone = transform.Find("PyromancerStaff(Clone)");
        if (pyromancerclone != null)
        {
            CmdUnEquipPyromancer(pyromancerclone.gameObject);
        }
    }

    [Command]
    public void CmdUnEquipPyromancer(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// Clears gear, then requests the life staff at the right hand.
    /// </summary>
    [Client]
    void EquipWhiteMage()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        UnEquipAll();
        CmdEquipWhiteMage(bodyLocation.rightHand.position, bodyLocation.rightHand.rotation, gameObject);
    }

    /// <summary>
    /// Server side for the life staff, same flow as the other gear commands.
    /// </summary>
    [Command]
    public void CmdEquipWhiteMage(Vector3 p, Quaternion r, GameObject g)
    {
        if (g != gameObject)
        {
            return;
        }
        GameObject life = Instantiate(weaponPrefab.lifeStaffPrefab, p, r) as GameObject;
        life.transform.parent = g.transform;
        NetworkServer.Spawn(life);
        RpcSyncWhiteMageOnce(life.transform.localPosition, life.transform.localRotation, life, life.transform.parent.gameObject);
    }

    [ClientRpc]
    public void RpcSyncWhiteMageOnce(Vector3 localPos, Quaternion localRot, GameObject life, GameObject parent)
    {
        life.transform.parent = parent.transform;
        life.transform.localPosition = localPos;
        life.transform.localRotation = localRot;
    }

    /// <summary>
    /// Removes the life staff found by its instance name, if present.
    /// </summary>
    [Client]
    void UnEquipWhiteMage()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        Transform whitemageclone = transform.Find("WhiteMageStaff(Clone)");
        if (whitemageclone != null)
        {
            CmdUnEquipWhiteMage(whitemageclone.gameObject);
        }
    }

    [Command]
    public void CmdUnEquipWhiteMage(GameObject child)
    {
        if (!IsOwnChild(child))
        {
            return;
        }
        NetworkServer.Destroy(child);
    }

    /// <summary>
    /// Asks the server to remove every known class item, so a class switch starts with empty hands;
    /// items that are not present are skipped.
    /// </summary>
    void UnEquipAll()
    {
        UnEquipJuggernaut();
        UnEquipBerserker();
        UnEquipMarksman();
        UnEquipPyromancer();
        UnEquipWhiteMage();
    }

    /// <summary>
    /// Finds the five class icons in the scene by object name, caches their Image components and
    /// hides them all. If a named object is missing, GameObject.Find returns null and the next
    /// GetComponent call throws.
    /// </summary>
    void fishObjects()
    {
        // fisher is only a scratch holder; after this method it still points at the last icon
        // object found.
        fisher = GameObject.Find("JuggernautClassImg");
        uiElement.juggernautImgUI = fisher.GetComponent<Image>();
        uiElement.juggernautImgUI.enabled = false;

        fisher = GameObject.Find("BerserkerClassImg");
        uiElement.berserkerImgUI = fisher.GetComponent<Image>();
        uiElement.berserkerImgUI.enabled = false;

        fisher = GameObject.Find("MarksmanClassImg");
        uiElement.marksmanImgUI = fisher.GetComponent<Image>();
        uiElement.marksmanImgUI.enabled = false;

        fisher = GameObject.Find("PyromancerClassImg");
        uiElement.pyromancerImgUI = fisher.GetComponent<Image>();
        uiElement.pyromancerImgUI.enabled = false;

        fisher = GameObject.Find("WhiteMageClassImg");
        uiElement.whiteMageImgUI = fisher.GetComponent<Image>();
        uiElement.whiteMageImgUI.enabled = false;
    }
    /// <summary>
    /// Shows only the icon for the current class and equips its gear. A class name matching no
    /// branch changes neither icons nor gear. The icons must already be cached by fishObjects.
    /// </summary>
    public void ClassChoice()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        else if (playerClass == "Juggernaut")
        {
            // All five flags are set in every branch, so the previous class's icon is hidden
            // without tracking which one it was.
            uiElement.juggernautImgUI.enabled = true;
            uiElement.berserkerImgUI.enabled = false;
            uiElement.marksmanImgUI.enabled = false;
            uiElement.pyromancerImgUI.enabled = false;
            uiElement.whiteMageImgUI.enabled = false;
            // Equipping comes after the icon update; each Equip method removes old gear before
            // requesting new gear.
            EquipJuggernaut();
        }
        else if (playerClass == "Berserker")
        {
            uiElement.juggernautImgUI.enabled = false;
            uiElement.berserkerImgUI.enabled = true;
            uiElement.marksmanImgUI.enabled = false;
            uiElement.pyromancerImgUI.enabled = false;
            uiElement.whiteMageImgUI.enabled = false;
            EquipBerserker();
        }
        else if (playerClass == "Marksman")
        {
            uiElement.juggernautImgUI.enabled = false;
            uiElement.berserkerImgUI.enabled = false;
            uiElement.marksmanImgUI.enabled = true;
            uiElement.pyromancerImgUI.enabled = false;
            uiElement.whiteMageImgUI.enabled = false;
            EquipMarksman();
        }
        else if (playerClass == "Pyromancer")
        {
            uiElement.juggernautImgUI.enabled = false;
            uiElement.berserkerImgUI.enabled = false;
            uiElement.marksmanImgUI.enabled = false;
            uiElement.pyromancerImgUI.enabled = true;
            uiElement.whiteMageImgUI.enabled = false;
            EquipPyromancer();
        }
        else if (playerClass == "WhiteMage")
        {
            uiElement.juggernautImgUI.enabled = false;
            uiElement.berserkerImgUI.enabled = false;
            uiElement.marksmanImgUI.enabled = false;
            uiElement.pyromancerImgUI.enabled = false;
            uiElement.whiteMageImgUI.enabled = true;
            EquipWhiteMage();
        }

    }
}
