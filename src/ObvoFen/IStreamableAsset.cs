namespace ObvoFen
{
    /// <summary>
    /// Content that can be downloaded as asset bundles: its id, the kinds it holds and, for each
    /// kind, the version and bundle URLs.
    /// </summary>
    public interface IStreamableAsset
    {
        string GetId();
        RequestType GetRequestType();
        RequestDetails GetRequestAssetDetails(RequestType _type);
    }
}
