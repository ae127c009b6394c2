/*
 * Hosts the task bar markup and reports its kind as ComponentTypes.TaskBar. It exposes its start
 * button, tray icon list and task item list through ITaskBar.
 */
using SkinInterfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SkinBase
{
    public partial class TaskBar : UserControl, ICustomComponent, ITaskBar
    {
        public TaskBar()
        {
            this.InitializeComponent();
        }

        public ComponentTypes Type
        {
            get
            {
                return ComponentTypes.TaskBar;
            }
        }

        /// <summary>
        /// Each property returns the element instance that InitializeComponent created from the
        /// markup.
        /// </summary>
        public Button StartButton
        {
            get
            {
                return this.startButton;
            }
        }

        public ItemsControl NotificationTray
        {
            get
            {
                return this.trayIcons;
            }
        }

        public ItemsControl TasksTray
        {
            get
            {
                return this.taskItems;
            }
        }

    }
}
