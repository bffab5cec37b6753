// Stand-in for BepInEx: the plugin attributes and base class, and the folder plugins load from. The
// loading itself is the host's (StandIn.Host).
using System;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
        }
    }

    public static class Paths
    {
        /// <summary>
        /// The folder of the plugin being loaded; its data files sit beside it.
        /// </summary>
        public static string PluginPath { get; internal set; }
    }
}
