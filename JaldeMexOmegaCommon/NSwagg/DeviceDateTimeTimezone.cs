namespace NSwagg
{
    /// <summary>
    /// Time zone of the controller's clock, as its REST API names it. Only the member 011 uses
    /// so far; the REST client adds the rest.
    /// </summary>
    public enum DeviceDateTimeTimezone
    {
        GMT936
    }
}
