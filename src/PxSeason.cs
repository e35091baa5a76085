/*
 * Stores a season count and start and end month strings, which default to "3", "1" and "12".
 */
using System.Web.UI.WebControls;

namespace VelneDex
    {
    class PxSeason
        {
        private string Seasons, StartMonth, EndMonth;

        #region Constructor

        internal PxSeason(string seasons = "3", string startMonth = "1", string endMonth = "12")
            { Seasons = seasons; StartMonth = startMonth; EndMonth = endMonth; }

        #endregion

        }
    }
