using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;


/// <summary>
/// The start: loads the house, then reads one command a line from standard input in place of the
/// keyboard and mouse, and runs a frame after each input (see README.md).
/// </summary>
public static class Program {

    public static void Main() {
        House.Load();
        string line;
        while (!PlayerLoop.HasQuit && (line = Console.ReadLine()) != null) {
            Console.WriteLine("> " + line);
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && words[0] == "quit") {
                break;
            }
            try {
                Run(words);
            } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
                Console.WriteLine("usage: look DX DY | move X Y | interact | release | key N | unkey N | pause | click resume|quit | wait SECONDS | show | quit");
            }
        }
    }

    private static void Run(string[] words) {
        switch (words.FirstOrDefault()) {
            case "look":
                House.Actions.FindAction("Player/Look").Perform(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "move":
                var move = new Vector2(Number(words[1]), Number(words[2]));
                if (move.sqrMagnitude == 0f) {
                    House.Actions.FindAction("Player/Move").Release();
                } else {
                    House.Actions.FindAction("Player/Move").Hold(move);
                }
                break;
            case "interact":
                House.Actions.FindAction("Player/Interact").Hold(1f);
                break;
            case "release":
                House.Actions.FindAction("Player/Interact").Release();
                break;
            case "key":
            case "unkey":
                KeyControl key = new[] { Keyboard.current.digit1Key, Keyboard.current.digit2Key, Keyboard.current.digit3Key }[int.Parse(words[1]) - 1];
                if (words[0] == "key") {
                    key.Press();
                } else {
                    key.Release();
                }
                break;
            case "pause":
                House.Actions.FindAction("Global/Pause").Perform(1f);
                break;
            case "click":
                var button = Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                    .FirstOrDefault(b => b.name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
                button?.onClick.Invoke();
                break;
            case "wait":
                PlayerLoop.Run(Number(words[1]));
                return;
            case "show":
                Show();
                return;
            default:
                throw new FormatException();
        }
        PlayerLoop.Step(Time.fixedDeltaTime);
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>
    /// What the screen shows.
    /// </summary>
    private static void Show() {
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name}, time {Time.time:0.00}, timeScale {Time.timeScale}, cursor {Cursor.lockState}");
        Player player = Player.Instance;
        if (player == null) {
            return;
        }
        Camera camera = Camera.main;
        Interactable target = player.interactionZone.GetClosestInteractable();
        var highlighted = InScene<MeshRenderer>()
            .Where(r => r.materials.Contains(House.Highlight)).Select(r => r.name).DefaultIfEmpty("nothing");
        Console.WriteLine($"player at {player.transform.position}, view {camera.transform.eulerAngles}, sanity {player.Sanity}/{player.MaxSanity}");
        Console.WriteLine($"target {target?.name ?? "none"}, highlighted {string.Join(", ", highlighted)}, held {player.HeldObject?.name ?? "nothing"}, mask overlay {(Object.FindAnyObjectByType<Canvas>() != null ? "on" : "off")}");
        var lights = Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        Console.WriteLine($"lights {(lights.Any(l => l.gameObject.activeInHierarchy) ? "on" : "off")}, clock {RoundManager.Instance.Timer.GetProgress():0%}, game {(RoundManager.Instance.GameStarted ? "started" : "not started")}");
        Console.WriteLine("clues: " + string.Join(", ", InScene<Clue>().Select(c => c.name)));
        var doors = InScene<Door>().Select(d => (d.name, d.IsOpen)).Concat(InScene<Drawer>().Select(d => (d.name, d.IsOpen)))
            .Select(d => $"{d.name} {(d.IsOpen ? "open" : "closed")}");
        var nails = InScene<Nail>().Select(n => $"{n.name} {(n.GetComponent<Interactable>() == null ? "out" : "in")}");
        var board = Object.FindAnyObjectByType<Board>();
        Console.WriteLine($"{string.Join(", ", doors)}; board {(board == null ? "gone" : board.rigidbody.isKinematic ? "attached" : "fallen")}; {string.Join(", ", nails)}");
        var pauseScreen = Object.FindAnyObjectByType<PauseScreen>();
        var rats = Object.FindAnyObjectByType<Rats>();
        var particles = new ParticleSystem.Particle[rats.particleSystem.particleCount];
        rats.particleSystem.GetParticles(particles);
        Vector3 centre = rats.transform.position + rats.particleSystem.shape.position;
        Console.WriteLine($"pause screen {(pauseScreen != null ? "shown" : "hidden")}, farthest rat {particles.Max(p => Vector3.Distance(p.position, centre)):0.00} from the centre");
    }

    private static T[] InScene<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
}
