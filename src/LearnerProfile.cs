/*
 * Keeps a learner's id and name as indented JSON in an EnglishTrainer folder under the local
 * application data directory. Load returns null when the file is missing, unreadable or has an
 * empty id, and Create then builds a new profile and writes it through Save. Save ignores any
 * write error, so the caller still gets a profile even if nothing reached disk.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EnglishTrainer;

// Stable per-machine learner identity (id + display name), persisted on this machine.
public class LearnerProfile
{
    internal static readonly string Dir =
        Path.Combine(Environment.GetEnvironmentVariable("LocalAppData")!, "EnglishTrainer");
    static readonly string LearnerFile = Path.Combine(Dir, "learner.json");

    [JsonPropertyName("id")]   public string Id { get; set; } = "";
    [JsonPropertyName("name")] public string Name { get; set; } = "";

    public static LearnerProfile? Load()
    {
        try
        {
            if (File.Exists(LearnerFile))
            {
                var p = JsonSerializer.Deserialize<LearnerProfile>(File.ReadAllText(LearnerFile));
                // A stored profile with an empty id counts as absent, so Create runs again.
                if (p != null && !string.IsNullOrEmpty(p.Id)) return p;
            }
        }
        catch { }
        return null; // first run - caller should prompt for a name
    }

    public static LearnerProfile Create(string name)
    {
        // The id is the first 8 hex characters of a dash-free GUID, such as "3f2a9c1e".
        var p = new LearnerProfile { Id = Guid.NewGuid().ToString("N")[..8] };
        // A null name is stored as an empty string.
        p.Name = (name ?? "").Trim();
        Save(p);
        return p;
    }

    public static void Save(LearnerProfile p)
    {
        try
        {
            if (!Directory.Exists(Dir)) Directory.CreateDirectory(Dir);
            var opts = new JsonSerializerOptions { WriteIndented = true };
            File.WriteAllText(LearnerFile, JsonSerializer.Serialize(p, opts));
        }
        catch { }
    }
}
