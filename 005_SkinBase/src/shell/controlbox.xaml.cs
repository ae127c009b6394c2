/*
 * A window control strip whose buttons and drag thumb are defined in XAML. It only exposes them
 * through the IControlBox properties and wires no behavior itself, so handlers must be attached by
 * whatever consumes the interface.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SkinInterfaces;

namespace SkinBase
{
    /// <summary>
    /// Control box class
    /// </summary>
    public partial class ControlBox : UserControl,IControlBox
    {

        /// <summary>
        /// Init
        /// </summary>
        public ControlBox()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Button CloseButton
        {
            get
            {
                return this.closeButton;
            }
        }

        public Button MinimizeButton
        {
            get { return this.minimizeButton; }
        }

        /// <summary>
        /// Maximize and send-to-background are toggle buttons, so they carry a checked state as
        /// well as click events.
        /// </summary>
        public ToggleButton MaximizeButton
        {
            get { return this.maximizeButton; }
        }

        public ToggleButton SendToBackgroundButton
        {
            get { return this.sendToBackgroundButton; }
        }

        /// <summary>
        /// A Thumb raises drag deltas instead of moving anything itself; the consumer must apply
        /// them to the window.
        /// </summary>
        public Thumb DragThumb
        {
            get { return this.dragThumb; }
        }
    }
}
