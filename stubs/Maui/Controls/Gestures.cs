// Stand-in for Microsoft.Maui.Controls gesture recognizers: Tapped/Command, PanUpdated, raised by the
// Send* methods that the person's input (Host or test) calls.
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public interface IGestureRecognizer { }

/// <summary>What carries gesture recognizers: views and spans.</summary>
public interface IGestureRecognizers
{
	IList<IGestureRecognizer> GestureRecognizers { get; }
}

public abstract class GestureRecognizer : Element, IGestureRecognizer { }

public class TappedEventArgs : EventArgs
{
	public TappedEventArgs(object parameter) => Parameter = parameter;
	public object Parameter { get; }
}

public class TapGestureRecognizer : GestureRecognizer
{
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
	public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
	public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
	public event EventHandler<TappedEventArgs> Tapped;

	public void SendTapped(View sender)
	{
		if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
		Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
	}
}

public class PanUpdatedEventArgs : EventArgs
{
	/// <summary>
	/// Carries only the status and TotalY; MAUI's PanUpdatedEventArgs also has TotalX and
	/// GestureId, which this stub neither sets nor exposes.
	/// </summary>
	public PanUpdatedEventArgs(GestureStatus type, double totaly = 0) { StatusType = type; TotalY = totaly; }
	public GestureStatus StatusType { get; }
	public double TotalY { get; }
}

public class PanGestureRecognizer : GestureRecognizer
{
	public event EventHandler<PanUpdatedEventArgs> PanUpdated;
	public void SendPan(View sender, GestureStatus status, double totalY) => PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(status, totalY));
}
