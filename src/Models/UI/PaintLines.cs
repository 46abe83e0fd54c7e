/*
 * Observable UI models for picking paint brands and lines, built on MvvmHelpers' ObservableObject
 * so that each property setter raises PropertyChanged for bound views. PaintLinesBrand holds a
 * brand's percentage, name, ids, a SwitchItem toggle and its own collection of PaintLinesLine
 * items. PaintLinesTableItem is a flatter row with a plain bool flag, a ModalLineSelectorType and
 * a parent id. Ids here are int, while the matching response types in CustomerWizard use long.
 */
using System;
using System.Collections.Generic;
using MvvmHelpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.Views.Modal;
using Action = DravaRo.Client.Models.Responses.CustomerWizard.Action;
using PaintLines = DravaRo.Client.Models.Responses.CustomerWizard.PaintLines;

namespace DravaRo.Client.Models.UI
{
    public class PaintLinesBrand : ObservableObject
    {
        private int _percentage;
        private string _name;
        private int _id;
        private SwitchItem _enabled;
        private int _manufactureId;
        private ObservableRangeCollection<PaintLinesLine> _lines;
        public PaintLinesBrand()
        {
            if (Enabled != null)
            {
                Enabled.PropertyChanged += (sender, e) =>
                {
                    OnPropertyChanged();
                };
            }
        }

        private Brand brand;

        /// <summary>
        /// Keeps the Brand object, which the copy constructor carries over to each copy.
        /// </summary>
        public PaintLinesBrand(Responses.CustomerWizard.Action manufacturer, Brand brand) 
        {
            this.brand = brand;
        }

        /// <summary>
        /// Enabled gets a new SwitchItem with the same field values, so toggling the copy leaves
        /// the original alone. Lines is a new collection holding the same PaintLinesLine instances,
        /// so edits to a line show in both. copy.Enabled must not be null, since its members are
        /// read directly, and copy.Lines is expected to be set.
        /// </summary>
        public PaintLinesBrand(PaintLinesBrand copy)
        {
            Percentage = copy.Percentage;
            Name = copy.Name;
            ID = copy.ID;

            Enabled = new SwitchItem()
            {
                Enabled = copy.Enabled.Enabled,
                ID = copy.Enabled.ID,
                IsVisible = copy.Enabled.IsVisible,
                Name = copy.Enabled.Name,
                Selected = copy.Enabled.Selected
            };
            ManufactureId = copy.ManufactureId;

            Lines = new ObservableRangeCollection<PaintLinesLine>();
            Lines.AddRange(copy.Lines);
            brand = copy.brand;
        }

        public int Percentage
        {
            get { return _percentage; }
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the stored one; every property below uses the same pattern.
                SetProperty(ref _percentage, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public int ID
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public SwitchItem Enabled
        {
            get { return _enabled; }
            set
            {
                SetProperty(ref _enabled, value);
            }
        }

        public int ManufactureId
        {
            get { return _manufactureId; }
            set
            {
                SetProperty(ref _manufactureId, value);
            }
        }

        /// <summary>
        /// Replacing the collection raises PropertyChanged; adding or removing lines raises the
        /// collection's own change events instead.
        /// </summary>
        public ObservableRangeCollection<PaintLinesLine> Lines
        {
            get { return _lines; }
            set
            {
                SetProperty(ref _lines, value);
            }
        }
    }

    public class PaintLinesLine : ObservableObject
    {
        private int _customerPaintLineId;

        private int _id;

        private string _name;

        private SwitchItem _enabled;

        /// <summary>
        /// Held as int, while the response Line's CustomerPaintLineId is long? and may be absent.
        /// </summary>
        public int CustomerPaintLineID
        {
            get { return _customerPaintLineId; }
            set
            {
                SetProperty(ref _customerPaintLineId, value);
            }
        }

        public int ID
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public SwitchItem Enabled
        {
            get { return _enabled; }
            set
            {
                SetProperty(ref _enabled, value);
            }
        }
    }

    public class PaintLinesTableItem : ObservableObject
    {
        private bool _enabled;

        private string _name;

        private int _id;

        private ModalLineSelectorType _type;

        private int _parentID;

        /// <summary>
        /// A plain bool, unlike the SwitchItem used by PaintLinesBrand and PaintLinesLine.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                SetProperty(ref _enabled, value);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public int ID
        {
            get { return _id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public ModalLineSelectorType Type
        {
            get { return _type; }
            set
            {
                SetProperty(ref _type, value);
            }
        }

        public int ParentID
        {
            get { return _parentID; }
            set
            {
                SetProperty(ref _parentID, value);
            }
        }
    }
}
