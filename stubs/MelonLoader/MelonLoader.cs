// Stand-in for the MelonLoader mod loader: only the members that the mod and its host here call.
using System;
using System.Collections.Generic;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type Type { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            Type = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Writes the bare text to standard output, whereas MelonLoader's logger adds a timestamp
        /// and the mod's name and also writes to its log file.
        /// </summary>
        public static void Msg(string text) => Console.WriteLine(text);
        /// <summary>
        /// Warnings are marked only by a "[Warning] " prefix; MelonLoader shows them with its
        /// timestamp and name, coloured yellow.
        /// </summary>
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
    }

    public static class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> categories = new Dictionary<string, MelonPreferences_Category>();

        internal static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        public static MelonPreferences_Category CreateCategory(string identifier)
        {
            if (!categories.TryGetValue(identifier, out var category))
                categories[identifier] = category = new MelonPreferences_Category(identifier);
            return category;
        }

        public static void Save()
        {
            var doc = TomlDocument.CreateEmpty();
            foreach (var category in categories.Values)
            {
                var table = new TomlTable();
                foreach (var entry in category.Entries.Values)
                    table.PutValue(entry.Identifier, entry.ToToml());
                doc.PutValue(category.Identifier, table);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, doc.SerializedValue);
        }
    }

    public class MelonPreferences_Category
    {
        internal readonly string Identifier;
        internal readonly Dictionary<string, MelonPreferences_Entry> Entries = new Dictionary<string, MelonPreferences_Entry>();

        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
        }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string description)
        {
            var entry = new MelonPreferences_Entry<T>(identifier, description) { Value = defaultValue };
            if (File.Exists(MelonPreferences.FilePath)
                && TomlParser.ParseFile(MelonPreferences.FilePath).TryGetValue(Identifier, out var table)
                && table is TomlTable t && t.TryGetValue(identifier, out var saved))
                entry.Value = TomletMain.To<T>(saved);
            Entries[identifier] = entry;
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        internal string Identifier;
        internal string Description;

        internal abstract TomlValue ToToml();
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }

        internal MelonPreferences_Entry(string identifier, string description)
        {
            Identifier = identifier;
            Description = description;
        }

        internal override TomlValue ToToml()
        {
            var value = TomletMain.ValueFrom(Value);
            value.Comments.PrecedingComment = Description;
            return value;
        }
    }
}
