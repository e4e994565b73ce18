/*
 * Declares the states of a Carrara parse; each value names the token a parser looks for next.
 */
namespace FixPoseChannels
{
    /// <summary>
    /// No member has an explicit value, so the 25 members are numbered 0 to 24 in the order
    /// declared.
    /// </summary>
    enum CarraraParseState
    {
        LookForJList,
        LookForActr,
        LookForActorName,
        LookForActorVcnt,
        LookForJDta,
        LookFor_wcnt,
        LookFor_rotX,
        LookFor_rotY,
        LookFor_rotZ,
        LookFor_sscl,
        LookFor_curv,
        LookFor_bulg,
        LookFor_nBlX,
        LookFor_nBlY,
        LookFor_nBlZ,
        LookFor_pBlX,
        LookFor_pBlY,
        LookFor_pBlZ,
        LookForSkiD,
        LookFor_prmj,
        LookFor_join,
        LookFor_weig,
        LookFor_Acto,
        LookFor_nami,
        LookFor_join2
    }
}
