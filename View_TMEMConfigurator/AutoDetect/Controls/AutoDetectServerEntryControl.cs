/*
 * Hosts the editor for one ServerEntry, with Entry and PossibleTypes exposed as dependency
 * properties for the markup to bind; both default to null. The static PossibleSubTypes list holds
 * the unit types offered for sub-server rows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public partial class AutoDetectServerEntryControl : UserControl
    {
       /// <summary>
       /// Static and shared by every instance, so a change to it is seen by all of them.
       /// </summary>
       public static ObservableList<UnitType> PossibleSubTypes = new ObservableList<UnitType>
        {
            UnitType.tisf_100,
            UnitType.rsb1000_PC,
            UnitType.tisf_005_014_029,
            UnitType.rsb3py_x
        };

        public static readonly DependencyProperty EntryProperty = DependencyProperty.Register(nameof(Entry), typeof(ServerEntry), typeof(AutoDetectServerEntryControl), new PropertyMetadata(null));
        public ServerEntry Entry { get => (ServerEntry)GetValue(EntryProperty); set => SetValue(EntryProperty, value); }
        public static readonly DependencyProperty PossibleTypesProperty = DependencyProperty.Register(nameof(PossibleTypes), typeof(IEnumerable<UnitType>), typeof(AutoDetectServerEntryControl), new PropertyMetadata(null));
        public IEnumerable<UnitType> PossibleTypes { get => (IEnumerable<UnitType>)GetValue(PossibleTypesProperty); set => SetValue(PossibleTypesProperty, value); }

        public AutoDetectServerEntryControl()
        {
            InitializeComponent();
        }
    }
}
