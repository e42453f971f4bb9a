namespace Common.ValueObjects
{
    /// <summary>
    /// Kind of sale element an invoice covers; the values are those stored in tipoElemento.
    /// </summary>
    public enum TipoElemento
    {
        TICKET = 0,
        REMISION = 1
    }

    /// <summary>
    /// Kind of element a return is recorded against.
    /// </summary>
    public enum ElementoDevolucion
    {
        REMISION = 1,
        TICKET = 0
    }

    /// <summary>
    /// estatusFactura of a supplier invoice; TODAS lists every status.
    /// </summary>
    public enum EstatusPagoLiquidacion
    {
        TODAS = -1,
        PENDIENTE = 0,
        PAGADA = 1
    }
}
