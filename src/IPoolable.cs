/// <summary>
/// An object kept in a GameObjectPool, told when it is taken out and put back.
/// </summary>
public interface IPoolable
{
    void OnGetFromPool();
    void OnPutToPool();
}
