/*
 * Stand-in for the game engine (UnityEngine): objects, components, clips and Time, with no scene,
 * renderer or audio device. RunFrame is the engine's frame loop, one frame per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        // Calls the message method (Awake, Update) when the behaviour declares one, public or not.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                behaviour.Send("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public enum AudioType
    {
        OGGVORBIS
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }

        /// <summary>One engine frame: Time moves on by step, then every live behaviour's Update runs.</summary>
        public static void RunFrame(float step)
        {
            deltaTime = step;
            unscaledTime += step;
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToList())
            {
                behaviour.Send("Update");
            }
        }
    }
}
