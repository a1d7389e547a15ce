/*
 * Sorts the half-open range [début, fin) of destination by recursive merge sort, using source as
 * scratch space; both lists must already hold the same elements in that range, because one-element
 * ranges are never copied.
 */
using System.Collections;

namespace LibTools
{
    public sealed class MergeSort
    {
        public delegate int CompareDelegate(object x, object y);
        public static void Sort(ArrayList source, ArrayList destination, int début, int fin, CompareDelegate comparer)
        {
            int longueur = fin - début;
            if (longueur <= 1)
            {
                return;
            }

            int milieu = (début + fin) / 2;
            //On trie les 2 moitiés du tableau
            Sort(destination, source, début, milieu, comparer);
            Sort(destination, source, milieu, fin, comparer);

            //On fusionne les 2 tableaux
            int index = début;
            int indexDébut = début;
            int indexMilieu = milieu;

            for (; index < fin; index++)
            {
                // Ties take the left half (<= 0), so equal items keep their order; halves [1,3]
                // and [2] merge to 1,2,3.
                if (indexMilieu >= fin || (indexDébut < milieu && comparer(source[indexDébut], source[indexMilieu]) <= 0))
                {
                    destination[index] = source[indexDébut];
                    indexDébut++;
                }
                else
                {
                    destination[index] = source[indexMilieu];
                    indexMilieu++;
                }
            }
        }
    }
}
