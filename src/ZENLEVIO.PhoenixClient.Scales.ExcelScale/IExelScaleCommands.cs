namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    /// <summary>
    /// The method names here differ from the Cmd methods on the proxy; the proxy implements this
    /// interface explicitly and hands each call to its Cmd method.
    /// </summary>
    public interface IExelScaleCommands
    {
        // command definitions from PC->EXCEL_SCALE    
        void GetWeight();
        void ZeroScale();
        void SetGeodesicCode(string code);
    }
}
