namespace IntegrationLib
{
    public delegate void LoginStateChanagedDelegate(object sender, Client.UserEventArgs args);
}
