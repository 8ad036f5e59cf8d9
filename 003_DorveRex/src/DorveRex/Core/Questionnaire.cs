/*
 * Reuses QuestionnaireContract unchanged under a local name, adding no members of its own.
 */
using JaltaLin.Contracts;
using static JaltaLin.Contracts.QuestionnaireContract;

namespace DorveRex.Core
{
    public class Questionnaire : QuestionnaireContract
    {
    }
}
