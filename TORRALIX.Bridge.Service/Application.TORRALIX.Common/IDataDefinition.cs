namespace Application.TORRALIX.Common
{
    /// <summary>
    /// Marks an interface whose get/set properties <see cref="Extensions.CopyTo{T, Q}"/> carries between the types that share it.
    /// </summary>
    public interface IDataDefinition
    {
    }
}
