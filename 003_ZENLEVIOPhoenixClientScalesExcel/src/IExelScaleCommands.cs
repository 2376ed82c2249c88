namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    /// <summary>
    /// The method names here differ from the Cmd methods on the proxy, and the proxy does not
    /// implement this interface.
    /// </summary>
    public interface IExelScaleCommands
    {
        // command definitions from PC->EXCEL_SCALE    
        void GetWeight();
        void ZeroScale();
        void SetGeodesicCode(string code);
    }
}
