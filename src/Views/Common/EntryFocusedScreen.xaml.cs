/*
 * Shows a full-screen text entry filled from an EditorFullScreen's Content. The button writes the
 * edited text back to its Value and closes the page.
 */
using DravaRo.Client.UI.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaRo.Client.Views.Common
{
	public partial class EntryFocusedScreen : ContentPage
	{
		private EditorFullScreen _editorEnter;

		public EntryFocusedScreen(EditorFullScreen entry) : this()
		{
			_editorEnter = entry;
			EntryData.Text = _editorEnter.Content;
		}

		public EntryFocusedScreen()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			EntryData.Focus();
		}

		/// <summary>
		/// Relies on the EditorFullScreen constructor having run, since the parameterless one
		/// leaves _editorEnter unset.
		/// </summary>
		private void Button_Clicked(object sender, EventArgs e)
		{
			_editorEnter.Value = EntryData.Text;
			Navigation.PopAsync(true);
		}
	}
}
