# name = queries separated by ';', ? takes a value passed to ExecuteScalar
count = select count(*) from example_people where name = ?
