// The motion-blur effect's namespace: TreasureBox.cs imports it but uses none of its types, so it only needs to exist.
namespace MotionBlur
{
}
