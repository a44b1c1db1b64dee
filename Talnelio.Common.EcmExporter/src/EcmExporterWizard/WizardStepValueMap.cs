/*
 * Walks the user through value mapping, one property pair at a time, for pairs where both source
 * and target properties are choice-typed. Loading builds the list and shows the first pair. The
 * Back and Next handlers move within that list and return false while a neighbouring pair exists.
 * They return true only at either end, which lets the wizard leave the step. Leaving forward
 * stores the panel's value pairs on the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.Windows.Wizard;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepValueMap : WizardStep
    {
        private readonly IEcmXmlStoreExporter _exporter;
        private readonly WizardPanelValueMap _panelValues;

        private PropertyPair _acutal;
        private List<PropertyPair> _properties;

        public WizardStepValueMap( WizardManager manager )
            : base( manager )
        {
            _exporter = ( (ExporterWizard) manager ).Exporter;
            _panelValues = new WizardPanelValueMap( _exporter, manager );

            // Buttons start disabled and are only enabled once the panel raises PropertiesLoaded.
            _panelValues.PropertiesLoaded += OnPropertiesLoaded;

            Panel = _panelValues;

            Title = "Value Mapping";
            Description = "Click a source field and select the target value in the Target Metadata Structure.";

            Type = PageType.Interior;

            SetButtonValues( false, false, false, false, RaiseButtonEvent.Back );
        }

        protected override void Loading()
        {
            // Only existing (not new) mappings whose source and target are both choice or
            // multi-choice types need value mapping.
            _properties = ( (ExporterWizard) Manager ).PropertyMapping.SelectMany( x => x.Value ).Where( x => !x.IsNew && ( x.SourceProperty.PropertyType == PropertyType.Choice || x.SourceProperty.PropertyType == PropertyType.MultipleChoice ) && ( x.TargetProperty.PropertyType == SpPropertyType.Choice || x.TargetProperty.PropertyType == SpPropertyType.MultiChoice ) ).ToList();

            _acutal = _properties.FirstOrDefault();

            // With no such pairs the step is skipped entirely and the panel is never filled.
            if ( _acutal == null )
            {
                _manager.ProceedToNextStep();
                return;
            }

            Description = "Click a source field and select the target value in the Target Metadata Structure for " + _acutal.TargetProperty.Name + " property.";
            _panelValues.UpdatePanels( _acutal.Target, _acutal.SourceProperty, _acutal.TargetProperty );
        }

        /// <summary>
        /// If true, a back button on wizard form will be enabled
        /// </summary>
        public override bool AllowMovingBack()
        {
            SetButtonValues( false, true, true, false, RaiseButtonEvent.Back );

            // For list [A, B, C] with B current this yields A; with A current it yields null, so
            // the wizard leaves the step.
            var prev = GetPrevious( _properties, _acutal );

            if ( prev == null )
            {
                return true;
            }

            _acutal = prev;

            _panelValues.UpdatePanels( _acutal.Target, _acutal.SourceProperty, _acutal.TargetProperty );

            Description = "Click a source field and select the target value in the Target Metadata Structure for " + _acutal.TargetProperty.Name + " property.";

            return false;
        }

        /// <summary>
        /// If true, a next button on wizard form will be enabled
        /// </summary>
        public override bool AllowMovingNext()
        {
            var next = GetNext( _properties, _acutal );

            // Leaving past the last pair is the only place the collected ValuePair is handed to
            // the wizard; going back out does not save it.
            if ( next == null )
            {
                ( (ExporterWizard) Manager ).ValueMapping = _panelValues.ValuePair;

                return true;
            }

            _panelValues.UpdatePanels( next.Target, next.SourceProperty, next.TargetProperty );

            _acutal = next;

            Description = "Click a source field and select the target value in the Target Metadata Structure for " + _acutal.TargetProperty.Name + " property.";

            return false;
        }

        /// <summary>
        /// Allows to finish a wizard
        /// </summary>
        public override bool AllowMovingDone()
        {
            // Finishing is never allowed from this step.
            return false;
        }

        private void OnPropertiesLoaded( object sender )
        {
            SetButtonValues( true, true, true, false, RaiseButtonEvent.Default );
        }

        private static T GetNext<T>( IEnumerable<T> items, T current )
        {
            try
            {
                // For [A, B, C] with current B this returns C; with current C, First throws on the
                // empty rest and the catch returns default, as it also does when current is
                // absent.
                return items.SkipWhile( x => !x.Equals( current ) ).Skip( 1 ).First();
            }
            catch
            {
                return default( T );
            }
        }

        private static T GetPrevious<T>( IEnumerable<T> items, T current )
        {
            try
            {
                // For [A, B, C] with current C this returns B; with current A the prefix is empty,
                // Last throws and default is returned.
                return items.TakeWhile( x => !x.Equals( current ) ).Last();
            }
            catch
            {
                return default( T );
            }
        }
    }
}
