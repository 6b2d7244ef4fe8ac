/*
 * Object pool of OutUIHint items, one per side for OutUIHandler.
 */
namespace SolreTec.Plinko {
    public class OutUIPool : ObjectPool<OutUIHint> { }
}
