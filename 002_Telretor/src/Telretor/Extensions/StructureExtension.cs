using TelretorData;

namespace Telretor.Extensions
{
    /**
         * Methods aid in doing common structure operations..
         */
    public static class StructureExtension
    {
        /**
         * Has Blueprint Parts In Structure
         * 
         * Checks to see if the any part inside the structure is a blue part
         */
        public static bool HasBlueprintPartsInStructure(this TelretorData.Structure structure)
        {
            foreach (Part part in structure.Parts)
                if (part.IsBlueprint)
                    return true;

            return false;
        }

        /**
         * Has Normal Part In Structure
         * 
         * Checks to see if an of the part inside the structure is NOT blue
         */
        public static bool HasNormalPartInStructure(this TelretorData.Structure structure)
        {
            foreach (Part part in structure.Parts)
                if (!part.IsBlueprint)
                    return true;

            return false;
        }

        public static int GetNormalPartsCountInStructure(this TelretorData.Structure structure)
        {
            var count = 0;
            foreach (Part part in structure.Parts)
                if (!part.IsBlueprint)
                    ++count;

            return count;
        }
        public static int GetFloatingPartsCountInStructure(this TelretorData.Structure structure)
        {
            var count = 0;
            foreach (Part part in structure.Parts)
                if (part.Floating)
                    ++count;

            return count;
        }

        /**
         * Is Blueprint Assembled
         * 
         * Checks to see if any of the parts inside the structure is a blue part.
         * Returns false if any one of the part is blue
         */
        public static bool IsBlueprintAssembled(this TelretorData.Structure structure)
        {
            foreach (Part part in structure.Parts)
                if (part.IsBlueprint)
                    return false;

            return true;
        }
    }
}
