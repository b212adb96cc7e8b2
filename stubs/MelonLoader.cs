// Stand-in for MelonLoader, the host that loads the mod inside the game: the mod base class, its
// info attribute, a console logger and the UserData folder, so the mod can be started outside it.
using System;
using System.IO;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class MelonMod
    {
        protected MelonMod()
        {
            // The host names each mod's logger after its MelonInfo.
            MelonInfoAttribute info = GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>();
            LoggerInstance = new MelonLogger.Instance(info?.Name ?? GetType().Name);
        }

        public MelonLogger.Instance LoggerInstance { get; }

        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name)
            {
                _name = name;
            }

            public void Msg(string text) => Console.WriteLine("[" + _name + "] " + text);

            public void Error(string text) => Console.Error.WriteLine("[" + _name + "] [ERROR] " + text);
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>Set by the host; UserData in the working folder until then.</summary>
        public static string UserDataDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
