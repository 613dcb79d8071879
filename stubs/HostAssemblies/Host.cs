// Stand-in for the host application's singleton, settings panel, command queue and setup
// assemblies: only the members that the listeners call.
using System;
using System.Collections.Generic;

namespace Torrimex.Obdatra.SingletonManagement
{
    /// <summary>
    /// Shutdown comes first, so that a type the registry has not seen reads as Shutdown.
    /// </summary>
    public enum InstantiationState
    {
        Shutdown,
        InProgress,
        Initialised,
        ShutdownInProgress,
        Instantiating,
        Instantiated,
        Unloading
    }

    public static class SingletonRegistry
    {
        private static readonly Dictionary<Type, InstantiationState> _States = new Dictionary<Type, InstantiationState>();

        public static void SetInstantiationState(Type type, InstantiationState state)
        {
            lock (_States)
                _States[type] = state;
        }

        public static InstantiationState GetInstantiationState(Type type)
        {
            lock (_States)
            {
                InstantiationState state;
                _States.TryGetValue(type, out state);
                return state;
            }
        }
    }
}

namespace Torrimex.Toolkit.SettingsPanel
{
    /// <summary>
    /// Marks a property that the host's settings panel lists under the given category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingAttribute : Attribute
    {
        public readonly string Category;

        public SettingAttribute(string category)
        {
            Category = category;
        }
    }

    /// <summary>
    /// Keeps the registered objects; the host's panel that shows their settings is not here.
    /// </summary>
    public class SettingsManager
    {
        private static readonly SettingsManager _Instance = new SettingsManager();
        public static SettingsManager Instance
        {
            get { return _Instance; }
        }

        private readonly List<object> _Registered = new List<object>();

        public void Register(object settingsOwner)
        {
            lock (_Registered)
                _Registered.Add(settingsOwner);
        }
    }
}

namespace Torrimex.Obdatra.CommandQueue
{
    public interface ICommand
    {
        object Execute();
    }
}

namespace Torrimex.Obdatra.SetupProperties
{
    public enum SimulateModeEnum
    {
        Disabled,
        Enabled
    }

    public class GlobalProperties
    {
        private static readonly GlobalProperties _Instance = new GlobalProperties();
        public static GlobalProperties Instance
        {
            get { return _Instance; }
        }

        public SimulateModeEnum SimulateMode = SimulateModeEnum.Disabled;
    }
}
