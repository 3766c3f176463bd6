/*
 * Persists one ApplicationSettings object as indented JSON in a named file under
 * ApplicationSettingsService._FULL_PATH. The constructor sets up serializer options, creates the
 * folder if needed and loads at once. Loading deserializes a fresh instance and copies its public
 * read-write properties onto the caller's object, so existing references to that object see the
 * loaded values. SaveSettings writes the object back, and Dispose calls it, so disposing the
 * wrapper is what persists changes. WriteOnlySettingsAttribute skips loading and
 * ReadOnlySettingsAttribute skips saving; errors in either are logged, never thrown.
 */
using Application.TORRALIX.Common.Attributes;

using Microsoft.Extensions.Logging;

using ReactiveUI;

using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Application.TORRALIX.Common
{
    public sealed class SettingsWrapper : IDisposable
    {
        private readonly ILogger? m_logger;
        private readonly string m_settingsFileName;
        private readonly JsonSerializerOptions m_options;
        private readonly ApplicationSettings m_settings;

        /// <summary>
        /// Static, so saves from every wrapper instance are serialized against each other, even for
        /// different files; Load takes no lock.
        /// </summary>
        private static readonly object _lock = new();

        public SettingsWrapper(ILogger? logger, ApplicationSettings settings)
        {
            m_logger = logger;
            m_settings = settings;
            m_settingsFileName = settings.GetSettingsFileName();
            // Properties are written camelCase, and nulls and read-only properties are left out of
            // the written file.
            m_options = new JsonSerializerOptions()
            {
                WriteIndented = true,
                IgnoreReadOnlyProperties = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            };
            // Values this converter handles are written as JSON null and read back as null instead
            // of being serialized member by member.
            m_options.Converters.Add(new IgnoreReactiveObjectBase());
            if (!System.IO.Directory.Exists(ApplicationSettingsService._FULL_PATH))
            {
                System.IO.Directory.CreateDirectory(ApplicationSettingsService._FULL_PATH);
            }

            // Runs before the constructor returns, so the settings object already holds file
            // values when the wrapper is handed out.
            Load();
        }

        private void Load()
        {
            // Do not load write only
            if (m_settings.GetType().GetCustomAttributes<WriteOnlySettingsAttribute>().Any())
            {
                return;
            }

            try
            {
                var path = System.IO.Path.Combine(ApplicationSettingsService._FULL_PATH, m_settingsFileName);
                // A missing or unreadable file throws here; the outer catch logs it and m_settings
                // keeps its current values.
                var json = System.IO.File.ReadAllText(path);
                var settings = JsonSerializer.Deserialize(json, m_settings.GetType(), m_options);

                // GetSetMethod() and GetGetMethod() without arguments return only public
                // accessors, so properties with a private getter or setter are not copied.
                var settingsProps = m_settings.GetType().GetProperties().Where(x => x.GetSetMethod() is not null && x.GetGetMethod() is not null);
                foreach (var prop in settingsProps)
                {
                    // A per-property try lets one failing property be logged and skipped while the
                    // rest still load; if the file held JSON null, every GetValue fails this way.
                    try
                    {
                        var value = prop.GetValue(settings);
                        prop.SetValue(m_settings, value);
                    }
                    catch (Exception e)
                    {
                        m_logger?.LogError(e, $"Failed to deserialize property '{prop.Name}' for {m_settings?.GetType().Name}.");
                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger?.LogError(e, $"Failed to load {m_settingsFileName}.");
            }
        }

        public void SaveSettings()
        {
            lock (_lock)
            {
                try
                {
                    // Do not save read only
                    if (m_settings.GetType().GetCustomAttributes<ReadOnlySettingsAttribute>().Any())
                    {
                        return;
                    }

                    var path = System.IO.Path.Combine(ApplicationSettingsService._FULL_PATH, m_settingsFileName);
                    var json = JsonSerializer.Serialize(m_settings, m_settings.GetType(), m_options);
                    // Overwrites the whole file with the current state.
                    System.IO.File.WriteAllText(path, json);
                }
                catch (Exception e)
                {
                    m_logger?.LogError(e, "Error saving settings.");
                }
            }
        }

        public void Dispose()
        {
            // Saving on dispose is the point where changes made during the wrapper's lifetime
            // reach disk.
            SaveSettings();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ignores ReactiveObject content in both directions, returning null on read and writing
        /// JSON null on write.
        /// </summary>
        private class IgnoreReactiveObjectBase : JsonConverter<ReactiveObject>
        {
            public override ReactiveObject Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => null;

            public override void Write(Utf8JsonWriter writer, ReactiveObject value, JsonSerializerOptions options) => writer.WriteNullValue();
        }
    }
}
