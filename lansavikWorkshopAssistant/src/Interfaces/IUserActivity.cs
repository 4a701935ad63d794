using System;

namespace lansavik.WorkshopAssistant.Interfaces
{
    /// <summary>
    /// An interface to indicate user activity to the android main activity.
    /// </summary>
    public interface IUserActivity
    {
        /// <summary>
        /// An event to indicate user activity.
        /// </summary>
        public event EventHandler OnUserActivity;
    }
}
