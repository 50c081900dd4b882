namespace norrilor
{
    public struct Reduction
    {
    }
}
