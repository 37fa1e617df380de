/*
 * Names three display-affinity values stored as unsigned 32-bit constants.
 */
namespace Solviren.App.Desktop.Services.Enums {
    public enum DisplayAffinity : uint {
        None = 0x00000000,
        Monitor = 0x00000001,
        ExcludeFromCapture = 0x00000011


    }
}
