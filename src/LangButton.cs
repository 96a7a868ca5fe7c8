/*
 * Shows the current language code on a button whose popup lists every language, marking the
 * selected one; picking a row closes the popup and switches language, and rebuilds the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace FlpExtractor;

public partial class LangButton : UserControl
{
	public LangButton()
	{
		InitializeComponent();
		Refresh();
		// Storing the handler lets Unloaded unsubscribe the same delegate that was added.
		Action h = Refresh;
		Loc.LanguageChanged += h;
		Unloaded += (s, e) => Loc.LanguageChanged -= h;
	}

	private void Refresh()
	{
		CodeText.Text = Loc.Code.ToUpperInvariant();
		Items.Children.Clear();
		for (int i = 0; i < Loc.Codes.Length; i++)
		{
			// A per-iteration copy, so each row's Click lambda captures its own index.
			int index = i;
			bool sel = i == Loc.Index;
			var row = new Button
			{
				Style = (Style)FindResource("MenuRow"),
				Foreground = (Brush)FindResource(sel ? "AmberBrush" : "TextBrush"),
				Content = new TextBlock
				{
					Text = (sel ? "● " : "   ") + Loc.Names[i],
					FontSize = 13.5,
					FontWeight = sel ? FontWeights.Bold : FontWeights.Normal
				}
			};
			row.Click += (s, e) => { Pop.IsOpen = false; Loc.Set(index, true); };
			Items.Children.Add(row);
		}
	}

	private void Btn_Click(object sender, RoutedEventArgs e) => Pop.IsOpen = !Pop.IsOpen;
}
