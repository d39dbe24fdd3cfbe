/*
 * Pairs a 1-based language index from the OCR library with its name, as GetLanguage builds it.
 */
namespace SoltaRix.Models.Navigation
{
    public class IRISRecoginizeLanguageModel
    {

        public int Key { get; set; }
        public string Name { get; set; }

        public IRISRecoginizeLanguageModel(int key, string name)
        {
            this.Key = key;
            this.Name = name;
        }
    }
}
