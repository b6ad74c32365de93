// Stand-in for NGUI's NGUITools (a third-party UI package no registry serves): only what the game's code calls.
public static class NGUITools
{
    public static float soundVolume = 1f;
}
