// Part of the stand-in for the Unity engine (see Engine.cs): an input system of named maps and
// actions that the host drives with Perform, Hold and Release, and keys that it presses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem {

    public class PlayerInput : Behaviour {
        public InputActionAsset actions;
    }

    public class InputActionAsset {

        private readonly InputActionMap[] maps;

        public InputActionAsset(params InputActionMap[] maps) {
            this.maps = maps;
        }

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public InputActionMap FindActionMap(string name) => maps.FirstOrDefault(m => m.name == name);

        /// <summary>
        /// Takes "Map/Action".
        /// </summary>
        public InputAction FindAction(string path) {
            // A path with no slash throws IndexOutOfRangeException in this stub; Unity also
            // accepts a bare action name and searches every map.
            string[] parts = path.Split('/');
            return FindActionMap(parts[0])?.actions.FirstOrDefault(a => a.name == parts[1]);
        }
    }

    public class InputActionMap {

        public string name { get; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputAction> actions { get; }

        public InputActionMap(string name, params string[] actionNames) {
            this.name = name;
            actions = actionNames.Select(n => new InputAction(n, this)).ToArray();
        }

        public void Enable() {
            enabled = true;
        }

        /// <summary>
        /// A held action is released, with its canceled event.
        /// </summary>
        public void Disable() {
            foreach (InputAction action in actions) {
                action.Release();
            }
            enabled = false;
        }
    }

    public class InputAction {

        public struct CallbackContext {
            internal object value;

            public T ReadValue<T>() where T : struct => value is T t ? t : default;
        }

        private object value;
        internal bool held;

        public string name { get; }
        public InputActionMap actionMap { get; }
        public IReadOnlyList<InputControl> controls { get; }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(string name, InputActionMap map) {
            this.name = name;
            actionMap = map;
            controls = new[] { new InputControl(this) };
        }

        /// <summary>
        /// A stored value of another type reads as default(T) in this stub, where Unity throws
        /// InvalidOperationException.
        /// </summary>
        public T ReadValue<T>() where T : struct => value is T t ? t : default;

        /// <summary>
        /// A single event, such as one mouse move. An action whose map is disabled does nothing.
        /// </summary>
        public void Perform(object value) {
            if (actionMap.enabled) {
                Fire(performed, value);
            }
        }

        /// <summary>
        /// Pressed and held with the value until Release.
        /// </summary>
        public void Hold(object value) {
            if (actionMap.enabled) {
                this.value = value;
                held = true;
                Fire(performed, value);
            }
        }

        public void Release() {
            if (actionMap.enabled && held) {
                value = null;
                held = false;
                Fire(canceled, null);
            }
        }

        private static void Fire(Action<CallbackContext> handlers, object value) {
            foreach (Action<CallbackContext> handler in handlers?.GetInvocationList() ?? new Delegate[0]) {
                try {
                    handler(new CallbackContext { value = value });
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class InputControl {

        private readonly InputAction action;

        internal InputControl(InputAction action) {
            this.action = action;
        }

        /// <summary>
        /// The threshold is ignored in this stub, and a control counts as actuated exactly while
        /// Hold has its action held; Unity compares the control's actuation magnitude with the
        /// threshold.
        /// </summary>
        public bool IsActuated(float threshold = 0f) => action.held;
    }

    public class Keyboard {

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
    }

    public class KeyControl {

        public bool isPressed { get; private set; }

        public void Press() {
            isPressed = true;
        }

        public void Release() {
            isPressed = false;
        }
    }
}
