/*
 * Relays user activity as an event. The most recently constructed instance is kept in a static
 * field, and DispatchUserActivity raises that instance's OnUserActivity; if no instance exists
 * yet, the call does nothing.
 */
using System;
using lansavik.WorkshopAssistant.Interfaces;

namespace lansavik.WorkshopAssistant.Droid.Platform
{
	public class UserActivity : IUserActivity
	{
		private static UserActivity ms_uaInstance;

		public UserActivity()
		{
			ms_uaInstance = this;
		}

		public static void DispatchUserActivity()
		{
			if (ms_uaInstance != null)
			{
				ms_uaInstance.OnUserActivity?.Invoke(ms_uaInstance, EventArgs.Empty);
			}
		}

		public event EventHandler OnUserActivity;
	}
}
