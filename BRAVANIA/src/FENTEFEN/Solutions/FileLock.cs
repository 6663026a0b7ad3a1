namespace BRAVANIA.FENTEFEN.Solutions;

/// <summary>
/// Lets one caller at a time through. WaitAsync returns once the lock is free and holds it until
/// the result is disposed, so an exception inside a using block still lets the next caller in.
/// </summary>
public class FileLock : IDisposable
{
    private readonly SemaphoreSlim semaphore = new(1, 1);

    public async Task<FileLock> WaitAsync()
    {
        await semaphore.WaitAsync();
        return this;
    }

    public void Dispose()
    {
        semaphore.Release();
    }
}
