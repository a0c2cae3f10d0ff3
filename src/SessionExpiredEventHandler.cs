namespace Sydavan.Client {
    /// <summary>
    ///  A user expired callback delegate.
    /// </summary>
    public delegate void SessionExpiredEventHandler(object sender, SessionExpiredEventArgs eventArgs);
}
