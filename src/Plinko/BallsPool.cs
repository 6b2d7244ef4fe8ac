/*
 * Object pool of PlinkoBall items; GameLogic draws dropped balls from it.
 */
namespace SolreTec.Plinko {
    public class BallsPool : ObjectPool<PlinkoBall> { }
}
