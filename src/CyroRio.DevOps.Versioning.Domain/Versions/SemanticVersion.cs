/*
 * Three-part version value that parses "major.minor.patch" text and applies a bump to produce the
 * next version.
 */
namespace CyroRio.DevOps.Versioning.Domain.Versions;

public readonly record struct SemanticVersion(int Major, int Minor, int Patch)
{
    public static SemanticVersion Parse(string value)
    {
        // Empty pieces are dropped and each piece is trimmed, so " 1 . 2 . 3 " and "1..2.3" both
        // parse as 1.2.3.
        var parts = value.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Exactly three integer parts are required, so "1.2" and "v1.2.3" throw.
        if (parts.Length != 3 || !int.TryParse(parts[0], out var major)
            || !int.TryParse(parts[1], out var minor)
            || !int.TryParse(parts[2], out var patch))
        {
            throw new VersioningException($"Invalid semantic version: {value}");
        }

        return new SemanticVersion(major, minor, patch);
    }

    /// <summary>
    /// Lower parts reset on a higher bump: from 1.4.2, Major gives 2.0.0, Minor gives 1.5.0, Patch
    /// gives 1.4.3, and None returns the same value.
    /// </summary>
    public SemanticVersion Apply(VersionBump bump)
    {
        return bump switch
        {
            VersionBump.Major => new SemanticVersion(Major + 1, 0, 0),
            VersionBump.Minor => new SemanticVersion(Major, Minor + 1, 0),
            VersionBump.Patch => new SemanticVersion(Major, Minor, Patch + 1),
            VersionBump.None => this,
            _ => throw new ArgumentOutOfRangeException(nameof(bump), bump, null)
        };
    }

    public override string ToString() => $"{Major}.{Minor}.{Patch}";
}
