using System;
using System.Collections.Generic;

namespace EldeNo.Tools
{
    /// <summary>
    /// This class can be used to test if the reference count is correct. For example: Call ReferenceAdded and ReferenceRemove for subscriptions by several classes. Let the test method assert the reference counter has the correct count at the end of the test.
    /// In .NET Framework, the Weak Event Pattern / WeakEventManager can be used for similar tests. But in .NET Core, the Weak Event Pattern implementation was removed Microsoft.
    /// </summary>
    public class ReferenceCountTester
    {
        /// <summary>
        /// Singleton; use Instance.
        /// </summary>
        private ReferenceCountTester() {}
        
        public static readonly ReferenceCountTester Instance = new ReferenceCountTester();
        /// <summary>
        /// Live count of references per owner class name. An owner is removed from the dictionary
        /// when its count returns to zero, so after a balanced test the dictionary is empty.
        /// </summary>
        public readonly Dictionary<string, int> SubscriptionsHandlerReferences = new Dictionary<string, int>();
        

        public void ReferenceAdded(string ownerClassName, ReferenceType referenceType)
        {
            var dictionary = GetMatchingDictionary(referenceType);
            
            if (dictionary.ContainsKey(ownerClassName))
            {
                dictionary[ownerClassName]++;
            }
            else
            {
                dictionary.Add(ownerClassName, 1);
            }
        }
        
        
        /// <summary>
        /// Returns true when this call removed the owner's last reference. Throws when there is no
        /// reference to remove, which shows an unbalanced remove.
        /// </summary>
        public bool ReferenceRemoved(string ownerClassName, ReferenceType referenceType)
        {
            var dictionary = GetMatchingDictionary(referenceType);
            
            if (!dictionary.ContainsKey(ownerClassName) || dictionary[ownerClassName] <= 0)
            {
                throw new Exception("ReferenceCountTester was misused. No reference found to remove");
            }

            if (dictionary[ownerClassName] == 1)
            {
                dictionary.Remove(ownerClassName);
                return true;
            }

            dictionary[ownerClassName]--;

            return false;

        }

        
        /// <summary>
        /// Only SubscriptionsHandler has a dictionary; any other type throws.
        /// </summary>
        private Dictionary<string, int> GetMatchingDictionary(ReferenceType referenceType)
        {
            if(referenceType == ReferenceType.SubscriptionsHandler)
            {
                return SubscriptionsHandlerReferences;
            }

            throw new Exception("unknown referenceType");
        }    
    }
}
