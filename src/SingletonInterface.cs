/// <summary>
/// Singleton lifecycle contract with Awake, Update and FixedUpdate, plus an explicit Destruct.
/// </summary>
public interface SingletonInterface
{
    void Awake();
    void Update();
    void FixedUpdate();
	void Destruct();
};
