namespace Application.TORRALIX.Common
{
    /// <summary>
    /// Marks a service of which the application holds a single instance.
    /// </summary>
    public interface ISingletonService
    {
    }
}
