using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace BL3675
{
/// <summary>
/// Implemented by <see cref="Application"/> to provide hook for bringing the first instance of
/// the application to the front instead of creating a second instance of the application when the
/// user attempts to run the application again.
/// </summary>
public interface ISingleInstanceApp
{
	/// <summary>
	/// Called when the user attempts to run the application again.  Instead of running two instances of the application
	/// this method is called on the first instance of the application that is running to allow it to handle the fact
	/// that the user attempted to run a second instance of the application.
	/// </summary>
	/// <param name="args">The command line arguments that the user passed to the second instance of the application
	/// after the name of the application itself.</param>
	bool SignalExternalCommandLineArgs(IList<string> args);
}
}
