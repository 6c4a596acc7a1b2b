# name = queries separated by ';', {key} is replaced by a value
count = select count(*) from example_people where name = '{name}'
