/*
 * Signals domain versioning failures such as bad versions or undecidable bumps.
 */
namespace CyroRio.DevOps.Versioning.Domain;

public sealed class VersioningException(string message) : Exception(message);
