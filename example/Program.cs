// The start: does the engine's part and no more. It builds in code the scene that PlayerControls expects, then reads
// standard input, one line a fixed step of the player loop, and prints what the player does after each line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each name is both a class the host can switch to and the prefix of an image named name +
    /// "ClassImg", which Icons finds again by that name.
    /// </summary>
    public static readonly string[] classes = { "Juggernaut", "Berserker", "Marksman", "Pyromancer", "WhiteMage" };
    public static PlayerControls player;
    public static GameObject mainCamera;

    public static void Main()
    {
        Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
            Console.WriteLine(Report());
        }
    }

    public static void Build()
    {
        // Reset empties the scene, the pending destroys and the spawned list first, so Build can
        // run again, as each test does, without objects left from an earlier scene.
        PlayerLoop.Reset();
        GameObject ground = new GameObject("Ground");
        ground.layer = 8;
        ground.transform.position = new Vector3(0, -0.5f, 0);
        // The box is centred 0.5 below the origin and is 1 high, so its top face lies at y = 0,
        // one unit under the player's start at y = 1.
        ground.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
        foreach (string playerClass in classes)
        {
            new GameObject(playerClass + "ClassImg").AddComponent<Image>();
        }
        mainCamera = new GameObject("Camera");
        mainCamera.AddComponent<CameraController>();

        GameObject me = new GameObject("Player");
        me.transform.position = new Vector3(0, 1, 0);
        me.AddComponent<Rigidbody>();
        player = me.AddComponent<PlayerControls>();
        player.isLocalPlayer = true;
        player.me = me.transform;
        // Layer 8 gives the mask 1 << 8 = 256, so ray casts with this mask see only the ground
        // box, since every other object here stays on layer 0.
        player.moveSetting.ground = 1 << ground.layer;
        // Each Child offset is local to the player, who has no rotation yet, so BulletSpawn starts
        // at (0, 1.5, 1) in the world.
        player.bodyLocation.bulletSpawn = Child(me, "BulletSpawn", new Vector3(0, 0.5f, 1));
        player.bodyLocation.rightHand = Child(me, "RightHand", new Vector3(0.5f, 0, 0.3f));
        player.bodyLocation.leftHand = Child(me, "LeftHand", new Vector3(-0.5f, 0, 0.3f));
        player.bodyLocation.melee = Child(me, "Melee", new Vector3(0, 0, 1));
        player.playerName = Child(me, "Name", new Vector3(0, 1.5f, 0)).gameObject.AddComponent<Text>();

        // Every prefab is taken out of the scene, so it gets no callbacks and no ray hits; only
        // clones made from it by Instantiate join the scene.
        player.weaponPrefab.shieldPrefab = Prefab("JuggernautSword");
        player.weaponPrefab.swordPrefab = Prefab("BerserkerSword");
        player.weaponPrefab.bowPrefab = Prefab("Bow");
        player.weaponPrefab.fireStaffPrefab = Prefab("PyromancerStaff");
        player.weaponPrefab.lifeStaffPrefab = Prefab("WhiteMageStaff");
        player.classModel.defaultModel = Prefab("Default");
        player.classModel.whiteMage = Prefab("WhiteMage");
        // The melee autos carry a BoxCollider, while the ranged autos and the spell carry a
        // Rigidbody, which the player loop moves by its velocity every fixed step.
        player.attackPrefab.juggernautAuto = Prefab<BoxCollider>("JuggernautAuto");
        player.attackPrefab.berserkerAuto = Prefab<BoxCollider>("BerserkerAuto");
        player.attackPrefab.whiteMageAuto = Prefab<BoxCollider>("WhiteMageAuto");
        player.attackPrefab.marksmanAuto = Prefab<Rigidbody>("MarksmanAuto");
        player.attackPrefab.pyromancerAuto = Prefab<Rigidbody>("PyromancerAuto");
        player.attackPrefab.whiteMageOne = Prefab<Rigidbody>("WhiteMageOne");
    }

    static Transform Child(GameObject parent, string name, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        child.parent = parent.transform;
        child.localPosition = localPosition;
        return child;
    }

    static GameObject Prefab(string name)
    {
        return PlayerLoop.Prefab(new GameObject(name));
    }

    static GameObject Prefab<T>(string name) where T : Component, new()
    {
        GameObject prefab = Prefab(name);
        prefab.AddComponent<T>();
        return prefab;
    }

    // One input line: a leading number N holds it for N steps, AXIS=value holds an axis, a bare name presses a
    // button on the first step, and class=, esc= and fly= do what the game's other screens would.
    public static void Run(string line)
    {
        int steps = 1;
        // Axes are cleared on every line, so an axis lasts only for the steps of the line that
        // names it.
        Input.axes.Clear();
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = word.Split('=');
            // A number is tested before the other forms, so "50" sets the step count rather than
            // pressing a button named 50; with several numbers on a line, the last one wins.
            if (int.TryParse(word, out int count))
            {
                steps = count;
            }
            else if (pair.Length == 1)
            {
                Input.buttonsDown.Add(word);
            }
            else if (pair[0] == "class")
            {
                PlayerControls.newPlayerClass = pair[1];
            }
            else if (pair[0] == "esc")
            {
                PlayerControls.escMenu = pair[1] == "1";
            }
            else if (pair[0] == "fly")
            {
                PlayerControls.devToolFly = pair[1] == "1";
            }
            else
            {
                // The value is parsed with the invariant culture, so "0.05" reads the same on any
                // machine.
                Input.axes[pair[0]] = float.Parse(pair[1], CultureInfo.InvariantCulture);
            }
        }
        // A count of 0 or less runs no step, and any pressed buttons then stay in the set until a
        // later step clears them.
        for (int i = 0; i < steps; i++)
        {
            PlayerLoop.Step();
            Input.buttonsDown.Clear();
        }
    }

    public static string[] Icons()
    {
        return classes.Where(c => GameObject.Find(c + "ClassImg").GetComponent<Image>().enabled).ToArray();
    }

    public static string Report()
    {
        Transform t = player.transform;
        string children = string.Join(", ", t.Cast<Transform>().Select(c => c.gameObject.name + " " + c.position));
        // Destroyed objects in the spawned list are dropped through Object's implicit bool.
        return "player " + t.position + " facing " + t.forward + " velocity " + player.GetComponent<Rigidbody>().velocity
            + " class " + player.playerClass + " icon " + string.Join(" ", Icons()) + " camera " + mainCamera.transform.position
            + "\n  children: " + children
            + "\n  spawned: " + string.Join(", ", NetworkServer.spawned.Where(g => g).Select(g => g.name + " " + g.transform.position));
    }
}
