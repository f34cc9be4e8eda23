/*
 * Holds EngineParam.Id, a plain enum of named engine parameter codes from nothing through resume,
 * with default sequential values; no code here gives the values any behavior.
 */
namespace DRASANEX.ObnerixCore
{
    public class EngineParam
    {
        public enum Id
            {
                nothing,
                tetriminoModification,
                gravitation,
                introduction,
                ready,
                generate,
                notGenerate,
                reset,
                lineStackPush,
                lineStockRelease,
                skillStockRelease,
                tetriminoShow,
                tetriminoHide,
                tetriminoChange,
                resume,
            };
    }
}
