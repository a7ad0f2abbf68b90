using System.Windows;

/// <summary>
/// Modes of the communicator
/// </summary>
public enum CommunicatorMode
{
	Normal,
	Search,
	CDR
}
