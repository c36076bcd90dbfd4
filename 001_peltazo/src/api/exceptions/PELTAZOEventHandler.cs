namespace peltazo.api.exceptions
{
    /// <summary>
    /// error custom Event Handler for PELTAZO classes
    /// </summary>
    public delegate void PeltazoEventHandler(object sender, PeltazoEventArgs e);
}
