/*
 * Times named actions. StartDebugAction stamps the current local time into a DebugAction, and
 * EndDebugAction adds the milliseconds elapsed since that stamp to one static total.
 */
using System;

namespace CYDANO.Business.Helpers
{
    public class DebugAction
    {
        #region Fields
        private DateTime startTime;
        private string actionName;
        #endregion

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        /// <summary>
        /// Action name
        /// </summary>
        public string ActionName
        {
            get { return actionName; }
            set { actionName = value; }
        }

        public DebugAction(DateTime startTime, string actionName)
        {
            StartTime = startTime;
            ActionName = actionName;
        }
    }

    public class DebugHelper
    {
        #region Fields
        #endregion
        #region Methods
        #region Static methods

        /// <summary>
        /// Shared by every caller for the life of the process; nothing here resets it.
        /// </summary>
        static double millisecondsTotal = 0;
        public static DebugAction StartDebugAction(string actionName)
        {
            return new DebugAction(DateTime.Now, actionName);
        }

        public static void EndDebugAction(DebugAction debugAction)
        {
            // DateTime.Now is wall-clock time, so a clock change between start and end skews the
            // amount added and can make it negative.
            double MillisecondsTime = DateTime.Now.Subtract(debugAction.StartTime).TotalMilliseconds;
            millisecondsTotal += MillisecondsTime;
        }
        #endregion //Static methods
        #endregion //Methods
        #region Construction
        #endregion //Construction
    }
}
