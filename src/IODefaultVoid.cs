/// <summary>
/// Obsolete IODefault that starts not ready and skips the base start-up's cube and layer setup.
/// </summary>
[System.Obsolete]
public class IODefaultVoid : IODefault
    {
    protected override void ioStart()
        {
        setReady(false);
        }
    }
