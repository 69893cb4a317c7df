/*
 * Compares two attributes by converting each one to a native attribute and passing both to a
 * native comparison. The instance members only suppress finalization.
 */
using System;
using DvtkData.Dimse;

namespace Wrappers
{
    public class MAttributeUtilities
    {
        public MAttributeUtilities()
        {
        }
                
		static public bool ComparePixelAttributes(DvtkData.Dimse.Attribute pSourceAttr, DvtkData.Dimse.Attribute pRefAttr)
		{
			if (pSourceAttr == null || pRefAttr == null)
			{
				throw new ArgumentNullException();
			}

			bool result = true;

			unsafe
			{
				DCM_ATTRIBUTE_CLASS* attr1 = Module1.ll(pSourceAttr);
				DCM_ATTRIBUTE_CLASS* attr2 = Module1.ll(pRefAttr);
				// If either conversion returns null the result stays true; it becomes false only
				// when se returns nonzero.
				if (attr1 != null && attr2 != null)
				{
					if (Module1.se((ATTRIBUTE_CLASS*)attr1, 0, (ATTRIBUTE_CLASS*)attr2) != 0)
					{
						result = false;
					}
				}
			}

			return result;
		}

        public void ReleaseResources()
        {
            GC.SuppressFinalize(this);
        }

        ~MAttributeUtilities()
        {
        }
    }
}
