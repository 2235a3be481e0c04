namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            JSONNode result = JSONNode.Parse(aJSON);
            return result;
        }
    }
}
