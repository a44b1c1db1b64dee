/*
 * Internal contract for option panels that read, save (returning a bool) and reset their settings.
 */
namespace Talnelio.DE2.OptionPanels
{
	internal interface IOptionPanel
	{
		void ReadSettings();
		bool SaveSettings();
		void ResetSettings();
	}
}
