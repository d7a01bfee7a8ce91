namespace ZenvoVo.Imaging
{
    /// <summary>
    /// Ways of turning a grey image into black and white dots. Threshold compares each pixel with
    /// the level alone; the others spread each pixel's rounding error over the neighbours not yet
    /// visited, each with its own weights.
    /// </summary>
    public enum DitherAlgorithms
    {
        Threshold,
        FloydSteinberg,
        Atkinson,
        JarvisJudiceNinke,
        Stucki,
        Burkes,
        Sierra
    }
}
