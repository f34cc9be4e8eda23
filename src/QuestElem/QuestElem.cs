// QuestMonsterData lives in namespace QuestElem and its callers name it without one.
global using QuestElem;
