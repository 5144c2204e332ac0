/*
 * Holds numeric settings shared across the controller: modes for ending processes, lower and upper
 * bounds for timeout and spaceout values, the progress bar range and the balloon display time.
 */
using System.Windows;

using System.Windows.Controls;


namespace SDVController
{
    /// <summary>
    /// These are mutable static ints, not const, so an assignment anywhere changes the value every
    /// reader sees.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// DO NOT DELETE THE PROCESSES
        /// </summary>
            public static int KILL_NOTHING = 1;

        /// <summary>
        /// DELETE THE PROCESS ONLY IF THERE IS ERROR
        /// </summary>
            public static int KILL_ERROR = 2;

        /// <summary>
        /// DELETE THE PROCESS IRRESPECTIVE OF ERROR OCCURING OR NOT
        /// </summary>
            public static int KILL_SUCCESS = 0;

        /// <summary>
        /// In each min and max pair the minimum is below the maximum.
        /// </summary>
        public static int SDV_MINIMUM_TIMEOUT = 1;
        public static int SDV_MAXIMUM_TIMEOUT = 50;

        public static int SDV_MINIMUM_SPACEOUT = 100;
        public static int SDV_MAXIMUM_SPACEOUT = 1800;

        /// <summary>
        /// THE MAXIMUM VALUE FOR PROGRESS BAR STATUS
        /// </summary>
        public static int PROGRESS_BAR_MAX = 100;

        /// <summary>
        /// THE MINIMUM VALUE FOR PROGRESS BAR STATUS
        /// </summary>
        public static int PROGRESS_BAR_MIN = 0;

        public static int BALLOON_TIMEOUT = 3000;

        /// <summary>
        /// EXIT CODES OF THE CONTROLLER
        /// </summary>
        public static int ERROR_CODE = -1;
        public static int SUCCESS_CODE = 0;

        /// <summary>
        /// WHETHER THE DRIVER TYPE IS SUPPORTED
        /// </summary>
        public static bool SUPPORTED = true;
        public static bool NOT_SUPPORTED = false;
    };
}
