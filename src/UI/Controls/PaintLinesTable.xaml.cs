using System;
using Xamarin.Forms;
using DravaRo.Client.Services;
using DravaRo.Client.UI.Cells;
using DravaRo.Client.Models.UI;

namespace DravaRo.Client.UI.Controls
{
    public partial class PaintLinesTable : ContentView
    {
        public static readonly BindableProperty BindingModelProperty =
            BindableProperty.Create("BindingModel", typeof(DravaRo.Client.Models.UI.PaintLinesTable),
                typeof(DravaRo.Client.Models.UI.PaintLinesTable), null,
                BindingMode.TwoWay, defaultValueCreator: bindable => new DravaRo.Client.Models.UI.PaintLinesTable());
        
        public DravaRo.Client.Models.UI.PaintLinesTable BindingModel
        {
            get { return (DravaRo.Client.Models.UI.PaintLinesTable)GetValue(BindingModelProperty); }
            set { SetValue(BindingModelProperty, value); }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(BindingModel) && BindingModel != null)
            {
                // Fires whenever a non-null model is assigned; a null model skips the message, so
                // the grid keeps its old content.
                MessagingCenter.Send(this.BindingModel, "PaintLinesTableNeedsUpdate");
            }
        }

        internal void RenderValidations()
        {
            // Clearing first means each call shows only the current messages, with no repeats from
            // earlier calls.
            this.ValidationsStack.Children.Clear();

            foreach (var message in this.BindingModel.ValidationMessages)
            {
                this.ValidationsStack.Children.Add(
                     new Label
                     {
                         HorizontalOptions = LayoutOptions.FillAndExpand,
                         Text = message,
                         TextColor = Color.Red
                     });
            }
        }

        public PaintLinesTable()
        {
            this.InitializeComponent();

            // This subscribes to this table's own default model, not to a model assigned later.
            this.BindingModel.PropertyChanged += (sender, e) =>
            {
                // the bindable proeprty for caleed with default value
                // will subscribe with that model and get PropertyChanged event 
                // further and PaintTable control will initialize before BingingModel will be set  
                MessagingCenter.Send((Models.UI.PaintLinesTable)sender, "PaintLinesTableNeedsUpdate");
            };

            // Messages go by type and name, not by sender, so each table redraws only for its own
            // model.
            MessagingCenter.Subscribe<DravaRo.Client.Models.UI.PaintLinesTable>(
            this, "PaintLinesTableNeedsUpdate",
            (table) =>
           {
               if (table == BindingModel)
                   table.AddContent(ref TableGrid);
           });

            // This handler ignores the sent model and renders messages from this control's own
            // BindingModel.
            MessagingCenter.Subscribe<DravaRo.Client.Models.UI.PaintLinesTable>(
            this, "PaintLinesTableValidationChanged",
            (table) =>
            {
                RenderValidations();
            });

        }
    }
}
