/*
 * Returns the start index of the nth occurrence of a substring, or -1 when there are fewer than n
 * occurrences.
 */
namespace Cybevel.Core.Utility
{
    public static class StringIndexOfNth
    {
        public static int IndexOfNth(this string stringToSearch, string stringToFind, int n)
        {
            const int ERROR_VALUE = -1;

            int indexOf = 0;

            if(n < 1)
            {
                throw new ArgumentOutOfRangeException("Parameter n must be greater than 0.");
            }

            for(int i = 0; i < n; i++)
            {
                indexOf = stringToSearch.IndexOf(stringToFind, indexOf);
                if (indexOf == -1)
                {
                    return ERROR_VALUE;
                } 
                // The search resumes one character past the start of each match, so overlapping
                // matches count. For example, "aaa".IndexOfNth("aa", 2) finds 0, then 1, and
                // returns 1.
                indexOf++;
            }
            return indexOf - 1;
        }

    }
}
