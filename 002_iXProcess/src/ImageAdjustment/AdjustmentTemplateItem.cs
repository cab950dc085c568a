/*
 * Wraps one AdjustmentTemplate for data binding. Property getters read the template, and the Name
 * and Adjustments setters write through to it, raise change notifications and fire OnChanged with
 * the template so a listener can store it. Name validity comes from a predicate supplied by the
 * owner and is evaluated on each read.
 */
using Caliburn.Micro;
using iXProcess.JsonConverters;
using DalveRix.Logging;
using System;
using System.CodeDom;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using System.Windows.Controls;

namespace iXProcess.ImageAdjustment
{
    class AdjustmentTemplateItem : PropertyChangedBase
    {
        /// <summary>
        /// Fired by Update and by the Name and Adjustments setters, always with the wrapped
        /// template.
        /// </summary>
        public event Action<AdjustmentTemplate> OnChanged;
        Func<AdjustmentTemplate, bool> _validateName;
        public AdjustmentTemplateItem(AdjustmentTemplate recipe, Func<AdjustmentTemplate, bool> validateName)
        {
            Template = recipe;
            this._validateName = validateName;
        }

        public void Update()
        {
            Logger.LogDebug($"Updated template {Template.Name}");
            OnChanged?.Invoke(Template);
        }

        public string AdjustmentTemplateFormat
        {
            get
            {
                return Template.AdjustmentTemplateFormat;
            }
            set
            {
                // Writes through without a change notification or OnChanged.
                Template.AdjustmentTemplateFormat = value;
            }
        }

        public string Name
        {
            get
            {
                return Template.Name;
            }
            set
            {
                Template.Name = value;
                NotifyOfPropertyChange(() => Name);
                // IsNameValid depends on the name, so bindings to it are told to re-read as well.
                NotifyOfPropertyChange(() => IsNameValid);
                OnChanged?.Invoke(Template);
            }
        }

        public bool IsNameValid
        {
            get { return _validateName.Invoke(this.Template); }
        }


        public string Adjustments
        {
            get
            {
                return Template.ConvertConfigSerialized;
            }
            set
            {
                // An exception from the assignment, the notification or an OnChanged handler is
                // logged as a warning and not rethrown.
                try
                {
                    Template.ConvertConfigSerialized = value;
                    NotifyOfPropertyChange("Adjustments");
                    OnChanged?.Invoke(Template);
                }
                catch (Exception)
                {
                    Logger.LogWarning("AdjustmentsTable is not complete. Missing " + value);
                }
            }
        }

        public bool IsFactoryTemplate
        {
            get { return Template.IsFactoryTemplate; }
        }

        /// <summary>
        /// The setter swaps the wrapped template without raising any notification.
        /// </summary>
        public AdjustmentTemplate Template { get; set; }
    }
}
