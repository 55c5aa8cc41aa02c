using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MineBex
{
    /// <summary>
    /// Turns visual styles on for the controls made inside its using block; Dispose puts back the
    /// state it found.
    /// </summary>
    public class EnableThemingInScope : IDisposable
    {
        private VisualStyleState oldState;

        public EnableThemingInScope(bool enable)
        {
            oldState = Application.VisualStyleState;
            if (enable)
            {
                Application.VisualStyleState = VisualStyleState.ClientAndNonClientAreasEnabled;
            }
        }

        public void Dispose()
        {
            Application.VisualStyleState = oldState;
        }
    }
}
