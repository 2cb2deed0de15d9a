/// <summary>
/// Marks an ad network service; its members are static, so the interface declares none.
/// </summary>
public interface IAdService {
}
