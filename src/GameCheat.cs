/*
 * Pairs a cheat's name and input sequence with the actions run on activation and deactivation,
 * either of which may be null.
 */
using System;

public class GameCheat
{
  public string Name;
  public GameCheatInput[] Code;
  public Action Activate;
  public Action Deactivate;

  public GameCheat(string name, GameCheatInput[] code, Action activate, Action deactivate)
  {
    Name = name;
    Code = code;
    Activate = activate;
    Deactivate = deactivate;
  }
}
