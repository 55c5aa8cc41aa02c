// Stand-in for Office's command bars, part of the host that loads MineBex: only the members that
// MineBex and its host call. A disabled button ignores Execute().
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition { msoBarTop = 1 }

    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : List<CommandBar>
    {
        /// <summary>
        /// Position, MenuBar and Temporary are ignored in this stub; in Office they set where the
        /// bar docks, whether it replaces the active menu bar and whether it is deleted when the
        /// application closes.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar((string)Name);
            Add(bar);
            return bar;
        }
    }

    public class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; private set; }
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls : List<CommandBarControl>
    {
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control = (MsoControlType)Type == MsoControlType.msoControlPopup ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            Add(control);
            return control;
        }
    }

    public class CommandBarControl
    {
        internal CommandBarControl()
        {
            Enabled = true;
        }

        public string Caption { get; set; }
        public bool Enabled { get; set; }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonState State { get; set; }
        public int FaceId { get; set; }

        /// <summary>
        /// The user clicks the button.
        /// </summary>
        public void Execute()
        {
            if (Enabled)
            {
                Host.Raise(Click, this, false);
            }
        }
    }
}
