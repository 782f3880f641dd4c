/// <summary>
/// Contract for objects that can be reset, randomized and asked whether enabled.
/// </summary>
public interface IRandomized
{
    void reset();

    void randomize();
   
    bool isenabled();
}
