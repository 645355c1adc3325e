using System;

namespace TorvaNia.Base.Models
{
	/// <summary>
	/// Implicit values run from GoHome 0 to Logout 5. Add new members only at the end.
	/// </summary>
	public enum ProcessActionType
	{
		// This Process Action type is to align with
		// ccm_ProcessActionType Enum
		// DO NOT change the numbers!
		GoHome,
		Page,
		URL,
		OpenApp,
		MessageCenter,
        Logout
	}
}
