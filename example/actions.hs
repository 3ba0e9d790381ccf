-- The Haskell a player writes for the battles: it goes into the in-game code editor, and the console
-- under it holds the expression to print, e.g. strikeAndHeal playerana slime (level 1) or
-- strikeAll playerana [bat, wolf] (level 2), where playerana is "player" + the name typed.
data Action = SwordSlash | Heal | RestoreMana deriving Show

-- The game binds the player and each living enemy with these constructors:
-- Player name (Char, Int) damage hp mana, and Enemy name (Char, Int) damage hp.
data Character = Player String (Char, Int) Int Int Int
               | Enemy String (Char, Int) Int Int

type Move = ((Char, Int), Action, (Char, Int))

position :: Character -> (Char, Int)
position (Player _ at _ _ _) = at
position (Enemy _ at _ _) = at

act :: Action -> Character -> Character -> Move
act action who whom = (position who, action, position whom)

strike :: Character -> Character -> [Move]
strike who whom = [act SwordSlash who whom]

strikeAndHeal :: Character -> Character -> [Move]
strikeAndHeal who whom = [act SwordSlash who whom, act Heal who who]

strikeAll :: Character -> [Character] -> [Move]
strikeAll who enemies = [act SwordSlash who enemy | enemy <- enemies]

rest :: Character -> [Move]
rest who = [act Heal who who, act RestoreMana who who]
