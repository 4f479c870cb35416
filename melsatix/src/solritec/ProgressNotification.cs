namespace solritec
{
/// <summary>
/// Meldet den Fortschritt mit einer Nachricht und einem Wert in Promille.
/// </summary>
public delegate void ProgressNotification(string message, int promille);
}
