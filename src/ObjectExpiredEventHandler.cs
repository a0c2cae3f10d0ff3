namespace Sydavan.Client {
    /// <summary>
    ///  A user expired callback delegate.
    /// </summary>
    public delegate void ObjectExpiredEventHandler(object sender, ObjectExpiredEventArgs eventArgs);
}
