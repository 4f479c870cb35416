namespace melsatix.ui.dlg
{
/// <summary>
/// Forms, deren Validierung beim Abbrechen übergangen werden soll.
/// </summary>
public interface IValidateIgnorer
{
	/// <summary>
	/// Set to true by the Cancel button before the dialog closes.
	/// </summary>
	bool IgnoreValidate
	{
		get;
		set;
	}
}
}
