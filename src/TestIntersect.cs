/*
 * Builds one mesh from the pairwise overlaps of the assigned objects when the scene starts. Each
 * unordered pair is intersected with Parabox CSG into its own temporary child object. All of those
 * are then unioned into a single child named Union, and the temporary children are destroyed.
 */
using UnityEngine;
using Parabox.CSG;

public class TestIntersect : MonoBehaviour
{
    public GameObject[] objects;
    public Material material;

    void Start()
    {
        IntersectList(objects);
    }

    // Parabox CSG - create intersections of all objects
    void IntersectList(GameObject[] objects)
    {
        // Count entries
        int combos = 0;
        // Counts unordered pairs, n(n-1)/2: with four objects the loop adds 3+2+1+0 for 6.
        for (int i = 0; i < objects.Length; i++)
        {
            combos += (objects.Length - i - 1);
        }

        GameObject[] intersections = new GameObject[combos];
        MeshFilter[] filters = new MeshFilter[combos];
        for (int i = 0; i < combos; i++)
        {
            intersections[i] = new GameObject();
            intersections[i].transform.SetParent(transform);
            intersections[i].name = "Intersection";
            intersections[i].AddComponent<MeshRenderer>().material = material;
            filters[i] = intersections[i].AddComponent<MeshFilter>();
        }

        int x = 0;

        for (int i = 0; i < objects.Length; i++)
        {
            for (int j = 0; j < objects.Length; j++)
            {
                if (j <= i)
                {
                    // Skip self-comparisons and filter out mirrored pairs
                }
                else
                {
                    // x advances only on kept pairs, so it walks filters in the order the pairs
                    // were counted and ends equal to combos.
                    filters[x].sharedMesh = CSG.Intersect(objects[i], objects[j]);
                    x++;
                }
            }
        }

        GameObject union = new GameObject();
        union.transform.SetParent(transform);
        union.name = "Union";
        union.AddComponent<MeshRenderer>().material = material;
        union.AddComponent<MeshFilter>().sharedMesh = CSG.Union(intersections);

        for (int i = 0; i < combos; i++)
        {
            // Runs after the Union mesh has been built from these objects, so only the merged
            // result stays under this transform.
            DestroyImmediate(intersections[i]);
        }
    }


    // Update is called once per frame
    void Update()
    {

    }
}
