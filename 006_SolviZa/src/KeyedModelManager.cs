/*
 * Stores models in a hash table under caller-chosen keys and reports each model entering or
 * leaving through notifyAdd and notifyRemove, including every model dropped by clear.
 */
using System;
using System.Collections;

namespace SolviZa
{
    public class KeyedModelManager : SolviZa.ModelManager
    {
        protected Hashtable objects;
        
        public void add(System.Object key, Model modelObject)
        {
            // Hashtable.Add throws on a duplicate or null key, so notifyAdd runs only once the
            // model is stored.
            objects.Add(key, modelObject);
            notifyAdd(modelObject);
        }
    
        public Model remove(System.Object key)
        {

            Model result = (Model) objects[key];
            // The Hashtable indexer yields null for an unknown key, so nothing is removed or
            // notified then.
            if (result ==null) return null;
            
            objects.Remove(key);
            notifyRemove(result);
            return result;
        }
    
    
        public System.Object find(System.Object key)
        {
            return objects[key];
        }
        
        public override void clear()
        {
            if (objects.Count != 0)
            {
                IEnumerator iter = objects.Values.GetEnumerator();
                while (iter.MoveNext())
                {
                    // A failing cast or notification is ignored so the remaining models are still
                    // reported before the table is emptied.
                    try
                    {
                    SolviZa.Model m1 = (SolviZa.Model)iter.Current;
                    notifyRemove(m1);
                    }
                    catch (Exception)
                    {
                    }
                }
                objects.Clear();
            }
        }
        
        public override int NumberOfObjects
        {
            get {
                return objects.Count;
            }
        }
        
        public override bool isEmpty()
        {
            return objects.Count == 0;
        }
    }

}
