using System;

#if __PUBLIC__
// CONSOLE STUFF
[AttributeUsage(AttributeTargets.Method)]
public class ConsoleCommandAttribute : Attribute
{
    public string name;
    public string shortcut;
    public object[] args;

    public ConsoleCommandAttribute(string name, string aliasFor = null, params object[] a)
    {
        this.name = name;
        shortcut = aliasFor;
        args = a;
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class ConsoleCommandAttributeFinalBuild : ConsoleCommandAttribute
{
    public ConsoleCommandAttributeFinalBuild(string n, string s = null, params object[] a) : base(n, s, a)
    {
    }
}
#endif
