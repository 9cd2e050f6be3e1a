namespace LanroFen
{
    // Tipos de valor JSON: objetos, arrays, strings, números, booleanos e null.
    public enum JsonKind { Obj, Arr, Str, Num, Bool, Null }
}
