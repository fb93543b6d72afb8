namespace FENRELIX.Code.Things
{
    // in the order World draws its layers; the value indexes World's draw lists
    public enum DrawLayer
    {
        BACKGROUND,
        BACKGROUND_HIGH,
        SUBTERRAIN,
        TERRAIN,
        DECAL,
        DECAL_HIGH,
        GROUND,
        FLYING,
        OVERLAY,
        FOREGROUND
    }
}
