/*
 * Code-behind for a control that shows a single server entry. The entry and the unit types offered
 * for it arrive through two dependency properties. Apart from registering those properties and
 * loading the XAML, it holds no logic.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls;

/// <summary>
/// Interaction logic for AutoDetectServerEntryControl.xaml
/// </summary>
public partial class AutoDetectServerEntryControl : UserControl
{
    /// <summary>
    /// Static and observable, so all instances share one list, and a change to it reaches every
    /// instance.
    /// </summary>
    public static ObservableList<UnitType> PossibleSubTypes = new()
    {
        UnitType.VLPPHost, UnitType.TMEMer, UnitType.SMS, UnitType.SUMR
    };


    public static readonly DependencyProperty EntryProperty = DependencyProperty.Register(
        nameof(Entry), typeof(ServerEntry), typeof(AutoDetectServerEntryControl),
        new PropertyMetadata());

    /// <summary>
    /// Has no default value, so it stays null until a value is set or bound.
    /// </summary>
    public static readonly DependencyProperty PossibleTypesProperty = DependencyProperty.Register(
        nameof(PossibleTypes), typeof(IEnumerable<UnitType>), typeof(AutoDetectServerEntryControl),
        new PropertyMetadata());

    public ServerEntry Entry
    {
        get => (ServerEntry)GetValue(EntryProperty);
        set => SetValue(EntryProperty, value);
    }

    public IEnumerable<UnitType> PossibleTypes
    {
        get => (IEnumerable<UnitType>)GetValue(PossibleTypesProperty);
        set => SetValue(PossibleTypesProperty, value);
    }

    public AutoDetectServerEntryControl()
    {
        InitializeComponent();
    }
}
