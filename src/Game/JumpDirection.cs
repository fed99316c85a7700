/*
 * Two-valued choice between left and right for a jump's direction.
 */
using Game;
namespace Game; 
public enum JumpDirection {Left, Right}
