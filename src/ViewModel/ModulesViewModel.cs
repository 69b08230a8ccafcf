/*
 * Exposes the gateway and Pconv enable flags of a ModulesModel as reactive booleans in two-way
 * sync with it, so toggling either one writes straight to the model.
 */
using ConfigEditor.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
	public class ModulesViewModel
	{
		private ModulesModel _model;
		public ModulesViewModel(ModulesModel model)
		{
			_model = model;
			IsEnabledGateway = model.ToReactivePropertyAsSynchronized(m => m.IsEnabledGateway);
			IsEnabledPconv = model.ToReactivePropertyAsSynchronized(m => m.IsEnabledPconv);
		}

		public ReactiveProperty<bool> IsEnabledGateway { get; private set; }
		public ReactiveProperty<bool> IsEnabledPconv { get; private set; }
	}
}
